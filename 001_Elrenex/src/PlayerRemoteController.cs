using Elrenex.Shared.Network.Player.Sound;
using UnityEngine;

/// <summary>
/// The in-game scene's registry of the local player's remote controllers; each registers itself
/// when it spawns with input authority.
/// </summary>
public class PlayerRemoteController : MonoBehaviour
{
    public DJController DjController;
    public EmojiController EmojiController;
    public NetPlayerSoundController PlayerSoundController;
}
