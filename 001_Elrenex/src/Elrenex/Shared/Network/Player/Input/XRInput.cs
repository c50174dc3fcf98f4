using Fusion;
using Fusion.Addons.HandsSync;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Input
{
    /// <summary>
    /// The networked input of a player, gathered each tick by DesktopPlayerInput (keyboard and mouse) or the VR
    /// input: movement and look, head and hand poses for IK, locomotion flags, body size and controller commands.
    /// </summary>
    public struct XRInput : INetworkInput
    {
        public Vector2 MoveDirection;
        public Vector2 LookRotationDelta;

        public Vector3 HeadPosition;
        public Quaternion HeadRotation;

        public Vector3 LeftHandIKPosition;
        public Quaternion LeftHandIKRotation;
        public Vector3 RightHandIKPosition;
        public Quaternion RightHandIKRotation;
        public HandTrackingMode LeftHandTrackingMode;
        public HandTrackingMode RightHandTrackingMode;
        public float LeftHandTrackingStateWeight;
        public float RightHandTrackingStateWeight;

        public XRControllerCommand leftControllerCommand;
        public XRControllerCommand rightControllerCommand;

        public bool IsFlying;
        public bool IsSwimming;
        public bool IsJumping;
        public bool IsCrouching;
        public bool IsSprinting;
        public bool IsThirdPerson;
        public bool IsAiming;

        public float HeightModel;
        public float WidthModel;
    }
}
