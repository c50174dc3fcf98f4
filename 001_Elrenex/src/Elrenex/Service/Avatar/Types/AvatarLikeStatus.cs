namespace Elrenex.Service.Avatar.Types
{
    /// <summary>Whether the signed-in user likes an avatar, and its like count.</summary>
    public class AvatarLikeStatus
    {
        public string avatarId;
        public bool isLiked;
        public int likedCount;
    }
}
