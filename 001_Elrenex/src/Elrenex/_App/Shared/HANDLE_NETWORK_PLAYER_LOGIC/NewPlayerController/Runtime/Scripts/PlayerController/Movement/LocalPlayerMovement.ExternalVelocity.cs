using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement
{
    public partial class LocalPlayerMovement
    {
        /// <summary>
        /// A push the character is given from outside its input (off a climb surface); it decays
        /// each frame.
        /// </summary>
        private Vector3 _externalVelocity;
    }
}
