using System;

namespace Elrenex._App.Shared.Datas.Notification
{
    /// <summary>
    /// One notification of the notification service (also the payload of a socket notification):
    /// who sent what to whom, its action and status, and whether it was read.
    /// </summary>
    [Serializable]
    public class NotificationData
    {
        public string notificationId;
        public string serviceType;
        public bool isActionable;
        public string actionType;
        public string actionStatus;
        /// <summary>The action's payload as a JSON string.</summary>
        public string metadata;
        public bool isRead;
        public string entityType;
        public string entityId;
        public string templateKey;
        public object templateArgs;
        public string thumbnailURL;
        public string nickName;
        public string message;
        public string receiverId;
        public string senderId;
        public string invitationId;
        public string createdAt;
    }
}
