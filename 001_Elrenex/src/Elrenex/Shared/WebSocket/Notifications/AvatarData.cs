/*
 * Notification payload carrying avatar, like and thumbnail identifiers on top of
 * BaseNotificationData.
 */
using System;
using Elrenex._App.Shared.Datas.Notification;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class AvatarData : BaseNotificationData
    {
        public string avatar_id;
        public string like_id;
        public string thumbnail;
    }
}
