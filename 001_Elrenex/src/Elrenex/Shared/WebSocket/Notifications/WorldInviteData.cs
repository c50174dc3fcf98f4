/*
 * World-invite notification payload: NotificationData plus a session string. It can be built by
 * copying an existing NotificationData, and it offers a static helper that pulls the world ID out
 * of a session string.
 */
using System;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.Notification;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class WorldInviteData : NotificationData
    {
        public string session;


        /// <summary>
        /// Copies each listed base field from notificationData; session is not among them, so it is
        /// still null after construction.
        /// </summary>
        public WorldInviteData(NotificationData notificationData)
        {
            notificationId = notificationData.notificationId;
            serviceType = notificationData.serviceType;
            isActionable = notificationData.isActionable;
            actionType = notificationData.actionType;
            actionStatus = notificationData.actionStatus;
            metadata = notificationData.metadata;
            isRead = notificationData.isRead;
            entityType = notificationData.entityType;
            entityId = notificationData.entityId;
            templateKey = notificationData.templateKey;
            templateArgs = notificationData.templateArgs;
            thumbnailURL = notificationData.thumbnailURL;
            nickName = notificationData.nickName;
            message = notificationData.message;
            receiverId = notificationData.receiverId;
            senderId = notificationData.senderId;
            invitationId = notificationData.invitationId;
            createdAt = notificationData.createdAt;
        }

        /// <summary>
        /// Returns the text before the first underscore, the whole string when there is no
        /// underscore, and an empty string for null or empty input. For example, "w1_s2" gives
        /// "w1", "a_b_c" gives "a", and "w1" gives "w1".
        /// </summary>
        public static string ExtractWorldIDFromSession(string session)
        {
            if (string.IsNullOrEmpty(session))
            {
                return string.Empty;
            }

            int separatedIndex = session.IndexOf('_');
            if (separatedIndex < 0)
            {
                return session;
            }

            string firstPart = session.Substring(0, separatedIndex);
            return firstPart;
        }
    }
}
