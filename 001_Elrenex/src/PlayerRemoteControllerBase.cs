using Fusion;

/// <summary>
/// Base of the per-player remote controllers (DJ, emoji) that the server spawns under each
/// player's avatar; ParentId names the player it belongs to.
/// </summary>
public class PlayerRemoteControllerBase : NetworkBehaviour
{
    [Networked] public PlayerRef ParentId { get; set; }
}
