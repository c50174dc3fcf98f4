using Fusion;

namespace Elrenex.Features.Server.Sync
{
    /// <summary>
    /// A controller the server spawns for each player under that player's avatar (DJ, emoji); ParentId is the player
    /// it belongs to, and that player holds its input authority.
    /// </summary>
    public abstract class PlayerRemoteControllerBase : NetworkBehaviour
    {
        [Networked] public PlayerRef ParentId { get; set; }
    }
}
