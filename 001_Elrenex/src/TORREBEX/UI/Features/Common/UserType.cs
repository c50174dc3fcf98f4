/*
 * User relation kinds numbered 1 to 8; zero matches no member.
 */
namespace TORREBEX.UI.Features.Common
{
    public enum UserType
    {
        FriendUser = 1,
        BlockedUser,
        FriendRequestUser,
        RequestReceivedUser,
        StrangerUser,
        FollowingUser,
        FollowerUser,
        JoinUser
    }
}
