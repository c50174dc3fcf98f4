/*
 * Friend notification payload that adds only a thumbnail to BaseNotificationData.
 */
using System;
using Elrenex._App.Shared.Datas.Notification;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class FriendData : BaseNotificationData
    {
        public string thumbnail;
    }
}
