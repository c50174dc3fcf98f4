namespace Elrenex.Shared.Datas
{
    /// <summary>What the invite popup shares with friends: an avatar.</summary>
    public class AvatarInviteBody
    {
        public string ShareAvatarId { get; set; }
    }
}
