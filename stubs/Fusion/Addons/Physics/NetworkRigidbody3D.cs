// Stand-in for Fusion Physics addon's NetworkRigidbody3D: the networked rigidbody of an object (plain).
using UnityEngine;

namespace Fusion.Addons.Physics
{
    public class NetworkRigidbody3D : NetworkBehaviour
    {
        public Rigidbody Rigidbody => GetComponent<Rigidbody>();

        public bool UseRenderSleepThresholds { get; set; }

        public void Teleport(Vector3? position = null, Quaternion? rotation = null)
        {
            if (position.HasValue) transform.position = position.Value;
            if (rotation.HasValue) transform.rotation = rotation.Value;
        }

        [SerializeField] private Transform _interpolationTarget;
        /// <summary>The transform drawn between ticks; the object's own one unless another is set.</summary>
        public Transform InterpolationTarget { get => _interpolationTarget != null ? _interpolationTarget : transform; set => _interpolationTarget = value; }
    }
}
