/*
 * Social list titles as constant strings: friends, received requests, blocked users, following and
 * followers; consts are inlined into callers.
 */
namespace TORREBEX.UI.Features.Common
{
    public static class FriendConstants
    {
        public const string LISTFRIEND          = "Friends";
        public const string REQUESTRECEIVED     = "Request Received";
        public const string BLOCKUSER           = "Block Users";

        public const string FOLLOWING           = "Following";
        public const string FOLLOWER            = "Follower";
    }

}
