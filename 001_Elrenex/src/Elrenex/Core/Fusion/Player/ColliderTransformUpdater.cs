/*
 * Copies each hand's interpolation-target pose onto its collider transform every network tick.
 * Only the peer with state authority keeps the component, so the colliders are moved in one place.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Core.Fusion.Player
{
    public class ColliderTransformUpdater : NetworkBehaviour
    {
        [SerializeField] Transform _rightHandColliderTransform;
        [SerializeField] Transform _leftHandColliderTransform;
        [SerializeField] Transform _rightHandInterpolationTarget;
        [SerializeField] Transform _leftHandInterpolationTarget;

        public override void Spawned()
        {
            // Other peers remove only this component, not the GameObject, so their colliders are
            // never driven from here.
            if (!HasStateAuthority)
            {
                // If this component is not the state authority, destroy it.
                Destroy(this);
            }
        }

        public override void FixedUpdateNetwork()
        {
            // Position and rotation are set in one call, once per tick, after the interpolation
            // targets have been placed.
            _rightHandColliderTransform.SetPositionAndRotation(_rightHandInterpolationTarget.position, _rightHandInterpolationTarget.rotation);
            _leftHandColliderTransform.SetPositionAndRotation(_leftHandInterpolationTarget.position, _leftHandInterpolationTarget.rotation);

        }
    }
}
