using Fusion;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// The networked input of a VR player: head and hand poses, stick movement and look, locomotion flags and both hands'
    /// grab values. Read each tick by PlayerKCC, NetPlayerControllerForVr and NetPlayerAnimForVr.
    /// </summary>
    public struct InputData : INetworkInput
    {
        public Vector3 HeadPosition;
        public Quaternion HeadRotation;
        public Vector3 LeftHandPosition;
        public Quaternion LeftHandRotation;
        public Vector3 RightHandPosition;
        public Quaternion RightHandRotation;
        public Vector2 MoveDirection;
        public Vector2 LookRotationDelta;
        public bool IsFlying;
        public bool IsSwimming;
        public bool IsJumping;
        public GrabInfo LeftGrabInfo;
        public GrabInfo RightGrabInfo;
        public NetworkButtons Actions;
    }
}
