/*
 * Match-found notification payload: result flag, error details, region, world, session, timestamp
 * and message.
 */
using System;
using Elrenex._App.Shared.Datas.Notification;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class MatchFoundData : BaseNotificationData
    {
        /// <summary>
        /// The new modifier hides the base class's type member, so this field is what gets read
        /// through a MatchFoundData reference.
        /// </summary>
        public new string type;
        public string errorCode;
        public string errorMessage;
        public string region;
        public string worldId;
        public bool success;
        public string session;
        public long timestamp;
        public string message;
    }
}
