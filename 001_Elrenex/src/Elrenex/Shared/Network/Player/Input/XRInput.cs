using Elrenex.Features.Client.XR.Input;
using Fusion;
using Fusion.Addons.HandsSync;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Input
{
    /// <summary>
    /// The player's network input for one tick: locomotion flags and directions, head and hand
    /// poses with their tracking mode, body size, and both controllers' commands. Desktop input
    /// fills the pose from the camera, VR input from the tracked devices.
    /// </summary>
    public struct XRInput : INetworkInput
    {
        public Vector2 MoveDirection;
        public Vector2 LookRotationDelta;

        public NetworkBool IsFlying;
        public NetworkBool IsSwimming;
        public NetworkBool IsJumping;
        public NetworkBool IsCrouching;
        public NetworkBool IsSprinting;
        public NetworkBool IsAiming;
        public NetworkBool IsThirdPerson;

        public float HeightModel;
        public float WidthModel;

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

        public InputDataController Left;
        public InputDataController Right;
    }
}
