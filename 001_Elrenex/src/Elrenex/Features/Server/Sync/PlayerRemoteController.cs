using Elrenex.Shared.Network.Player.Sound;
using UnityEngine;

namespace Elrenex.Features.Server.Sync
{
    /// <summary>
    /// In-game holder of the local player's remote controllers: its sound controller, DJ controller and emoji
    /// controller register themselves here when they spawn with the local player's input authority.
    /// </summary>
    public class PlayerRemoteController : MonoBehaviour
    {
        public NetPlayerSoundController PlayerSoundController { get; set; }
        public DJController DjController { get; set; }
        public EmojiController EmojiController { get; set; }
    }
}
