/*
 * World notification payload adding thumbnail, session, world and entity identifiers to
 * BaseNotificationData.
 */
using System;
using Elrenex._App.Shared.Datas.Notification;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class WorldData : BaseNotificationData
    {
        public string thumbnail;
        public string session;
        public string world_id;
        public string entity_id;
    }
}
