/*
 * Three small status enums for world, friend and avatar invites; WorldInviteStatus takes implicit
 * values 0 and 1.
 */
namespace Elrenex.Features.Client.Notifications
{
    public enum WorldInviteStatus
    {
        WorldID,
        Session
    }

    public enum FriendInviteStatus
    {
        Pending = 0,
        Accepted = 1,
        Rejected = 2,
        Followed = 3
    }

    public enum AvatarInviteStatus
    {
        Shared = 0,
        Liked = 1
    }
}
