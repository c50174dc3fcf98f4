namespace Elrenex.Shared.Datas
{
    /// <summary>What the invite popup invites friends to: a world.</summary>
    public class WorldInviteBody
    {
        public string WorldId { get; set; }
        public string WorldName { get; set; }
    }
}
