/*
 * A value type, copied on assignment, though ActionProfiles still refers to the same object. It
 * keeps separate yaw and pitch for the third-person camera (TpYaw, TpPitch) beside the general
 * ones, and a surface normal for climbing.
 */
using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement
{
    /// <summary>
    /// One frame of locomotion state handed from LocalPlayerController to LocalPlayerMovement.
    /// </summary>
    public struct LocomotionInputData
    {
        public bool IsDesktop;
        public bool IsThirdPerson;
        public bool IsFly;
        public bool IsSwim;
        public bool IsClimb;
        public bool IsCrouching;
        public bool IsSprinting;
        public Vector2 MoveDirection;
        public float CharacterBodyYaw;
        public float TpYaw;
        public float Yaw;
        public float Pitch;
        public float TpPitch;
        public Quaternion PlayerRotation;
        public Vector3 ClimbSurfaceNormal;
        public XRIPlayerActionProfiles ActionProfiles;
    }
}
