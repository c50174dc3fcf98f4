using UnityEngine;

namespace Elrenex_APP.Shared.Network.Player
{
    /// <summary>The head and hand poses of the local player at one frame, as the input last gathered them.</summary>
    public struct PlayerPoseSnapshot
    {
        public Vector3 HeadPosition;
        public Quaternion HeadRotation;
        public Vector3 LeftHandPosition;
        public Quaternion LeftHandRotation;
        public Vector3 RightHandPosition;
        public Quaternion RightHandRotation;
    }
}
