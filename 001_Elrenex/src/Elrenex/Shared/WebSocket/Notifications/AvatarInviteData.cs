/*
 * Avatar-invite notification payload that extends NotificationData with sender details, invite
 * status, creation time and an action-status string, exposed as auto-properties.
 */
using System;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Features.Client.Notifications;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class AvatarInviteData : NotificationData
    {
        public string SenderNickName { get; set; }
        public string SenderThumbnail { get; set; }
        public AvatarInviteStatus Status { get; set; }
        public DateTime CreatedAt { get; set; }
        public string NotificationActionStatus { get; set; }
    }
}
