/*
 * Notification categories; WORLD_AND_AVATAR_INVITATION is zero, so it is the default.
 */
namespace Elrenex.Features.Client.Notifications
{
    public enum NotificationType
    {
        WORLD_AND_AVATAR_INVITATION = 0,
        FRIEND_REQUEST = 1,
        SYSTEM = 2,
        EVENTS = 3,
        OTHERS = 4
    }
}
