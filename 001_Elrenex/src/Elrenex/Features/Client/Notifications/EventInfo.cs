/*
 * Defines the string codes that notifications carry and sorts notifications by them. The static
 * helpers match a NotificationData's actionType against groups of codes (friend, follow, world,
 * avatar, match). They also turn an actionable flag plus an actionStatus into a type label.
 * FriendInviteInfo wraps an existing NotificationData by copying its fields into a new instance,
 * and can take a nickname from the start of a message.
 */
using Elrenex._App.Shared.Datas.Notification;
using System;

namespace Elrenex.Features.Client.Notifications
{
    public static class EventInfo
    {
        private const string SOCIAL_BASE = "friend.";

        /// <summary>
        /// These four friend codes are the actionType values IsSocialNotification accepts.
        /// FRIENDS_FOLLOWED is also the only value IsFollowNotification accepts, so a follow counts
        /// as both social and follow.
        /// </summary>
        public const string FRIENDS_INVITE = "friend.requested";
        public const string FRIENDS_ACCEPTED = "friend.accepted";
        public const string FRIENDS_REJECTED = "friend.rejected";
        public const string FRIENDS_FOLLOWED = "friend.followed";

        /// <summary>
        /// Only accepted, rejected and pending are matched by the two Get...ActionStatus methods,
        /// so followed, canceled and deleted fall through to their empty-string result.
        /// </summary>
        public const string NOTIFICATION_ACTION_REJECTED = "rejected";
        public const string NOTIFICATION_ACTION_ACCEPTED = "accepted";
        public const string NOTIFICATION_ACTION_PENDING = "pending";
        public const string NOTIFICATION_ACTION_FOLLOWED = "followed";
        public const string NOTIFICATION_ACTION_CANCELED = "canceled";
        public const string NOTIFICATION_ACTION_DELETED = "deleted";

        /// <summary>
        /// Labels returned by the Get...ActionStatus methods: a pending item gets its own label,
        /// and a settled or non-actionable item becomes Other.
        /// </summary>
        public const string NOTIFICATION_TYPE_FRIEND_REQUEST = "FriendRequest";
        public const string NOTIFICATION_TYPE_WORLDINVITE_JOIN = "InviteJointWorld";

        public const string NOTIFICATION_TYPE_OTHER = "Other";

        public const string WORLDS_JOIN_SESSION = "world.invite.join";    // Invite by session ID
        public const string WORLDS_JOIN_WORLD_ID = "world.invite.sent";  // Invite by world ID
        public const string AVATAR_SHARED = "avatar.shared";
        public const string AVATAR_FAVORITES = "avatar.favorites";
        public const string MATCH_FOUND = "match_found";

        public const string AUTH_TIMEOUT = "auth_timeout";
        public const string AUTH_ERROR = "auth_error";
        public const string AUTH_SUCCESS = "auth_success";

        /// <summary>
        /// The flag is checked first, so a non-actionable item is Other whatever its status. For an
        /// actionable item, accepted or rejected gives Other and pending gives FriendRequest. Any
        /// other status returns an empty string, including null or a different casing such as
        /// "Pending".
        /// </summary>
        public static string GetFriendNotificationActionStatus(bool isActionable, string actionStatus)
        {
            if (!isActionable)
                return NOTIFICATION_TYPE_OTHER;
            switch (actionStatus)
            {
                case NOTIFICATION_ACTION_ACCEPTED:
                    return NOTIFICATION_TYPE_OTHER;
                case NOTIFICATION_ACTION_REJECTED:
                    return NOTIFICATION_TYPE_OTHER;
                case NOTIFICATION_ACTION_PENDING:
                    return NOTIFICATION_TYPE_FRIEND_REQUEST;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same mapping as the friend version, except that a pending actionable item yields
        /// InviteJointWorld: (true, "pending") gives "InviteJointWorld", while (true, "canceled")
        /// gives an empty string.
        /// </summary>
        public static string GetWorldNotificationActionStatus(bool isActionable, string actionStatus)
        {
            if (!isActionable)
                return NOTIFICATION_TYPE_OTHER;
            switch (actionStatus)
            {
                case NOTIFICATION_ACTION_ACCEPTED:
                    return NOTIFICATION_TYPE_OTHER;
                case NOTIFICATION_ACTION_REJECTED:
                    return NOTIFICATION_TYPE_OTHER;
                case NOTIFICATION_ACTION_PENDING:
                    return NOTIFICATION_TYPE_WORLDINVITE_JOIN;
            }
            return string.Empty;
        }

        public static bool IsSocialNotification(NotificationData notificationData)
        {
            // Exact, case-sensitive match on actionType, used the same way by the other
            // Is...Notification methods. A null actionType gives false, while a null
            // notificationData throws when actionType is read.
            return notificationData.actionType switch
            {
                FRIENDS_INVITE or FRIENDS_ACCEPTED or FRIENDS_REJECTED or FRIENDS_FOLLOWED => true,
                _ => false,
            };
        }

        public static bool IsFollowNotification(NotificationData notificationData)
        {
            return notificationData.actionType switch
            {
                FRIENDS_FOLLOWED => true,
                _ => false,
            };
        }

        public static bool IsWorldNotification(NotificationData notificationData)
        {
            return notificationData.actionType switch
            {
                WORLDS_JOIN_SESSION or WORLDS_JOIN_WORLD_ID => true,
                _ => false,
            };
        }

        public static bool IsAvatarNotification(NotificationData notificationData)
        {
            return notificationData.actionType switch
            {
                AVATAR_SHARED or AVATAR_FAVORITES => true,
                _ => false,
            };
        }

        public static bool IsMatchNotification(NotificationData notificationData)
        {
            return notificationData.actionType switch
            {
                MATCH_FOUND => true,
                _ => false,
            };
        }
    }

    [Serializable]
    public class FriendInviteInfo : NotificationData
    {
        /// <summary>
        /// Every field listed here is copied by assignment; a field added to NotificationData but
        /// not listed stays at its default in the wrapper.
        /// </summary>
        public FriendInviteInfo(NotificationData notificationData)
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
        /// Returns the text before the first space, so "Player1 sent you a request" gives
        /// "Player1". Null or empty input gives an empty string, and so does a message starting
        /// with a space, because Split then yields an empty first element.
        /// </summary>
        public static string ExtractNickNameFromMessage(string message)
        {
            if (string.IsNullOrEmpty(message)) return "";
            string[] words = message.Split(' ');
            if (words.Length == 0) return "";
            return words[0]; // Tên là từ đầu tiên
        }
    }
}
