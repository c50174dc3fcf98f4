using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input
{
    /// <summary>
    /// The input read by a locomotion module in one Tick. Toggles and triggers are true only on
    /// the frame they happen.
    /// </summary>
    public struct LocomotionInputSnapshot
    {
        public Vector2 MoveDirection;
        public Vector2 LookDelta;
        public float ZoomScroll;
        public bool IsSprinting;
        public bool CameraModeToggled;
        public bool IsAiming;
        public bool IsTeleportAiming;
        public bool IsTeleportFired;
        public bool FlyToggled;
        public bool SwimToggled;
        public bool IsCrouchToggle;
        public bool IsJumpTriggered;
    }
}
