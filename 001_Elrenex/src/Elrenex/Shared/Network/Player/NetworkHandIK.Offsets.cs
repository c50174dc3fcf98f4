using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public partial class NetworkHandIK
    {
        [Header("Offsets")]
        [SerializeField] private Vector3 defaultPositionOffset;
        [SerializeField] private Vector3 defaultRotationOffset;
        [SerializeField] private Vector3 IKPositionOffset;
        [SerializeField] private Vector3 IKRotationOffset;

        /// <summary>Extra offset of a finger-tracked wrist pose (euler angles for the rotation).</summary>
        [SerializeField] private Vector3 inputPositionOffset;
        [SerializeField] private Vector3 inputRotationOffset;

        /// <summary>The hand offsets last applied (the defaults until hand tracking gives others).</summary>
        private Vector3 _lastHandPositionOffset;
        private Vector3 _lastHandRotationOffset;
    }
}
