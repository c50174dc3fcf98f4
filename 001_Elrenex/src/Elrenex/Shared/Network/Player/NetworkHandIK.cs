/*
 * Moves one hand transform to follow a tracked input pose and passes the result on to a physics
 * hand object. Awake seeds the cached offsets and places the IK target at a fixed local offset.
 * UpdateFromInput then sets this transform from the input pose. UpdateHandPhysic copies the
 * resulting world pose to the XRObject.
 */
using Fusion.Addons.HandsSync;
using Elrenex.Core.Log;
using Elrenex._App.Shared.InteractionSystem;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public partial class NetworkHandIK : MonoBehaviour
    {
        [SerializeField] private XRObject handPhysicsObject;
        [SerializeField] private bool isLeftHand = false;
        [SerializeField] private Transform handIKTarget;

        public Vector3 HandPositionOffset => _lastHandPositionOffset;
        public Vector3 HandRotationOffset => _lastHandRotationOffset;

        private void Awake()
        {
            // Only logs when the target is missing; SetHandIKTransformOffset still runs after it.
            if (handIKTarget == null)
            {
                LogHelper.LogError("Hand IK Target is not assigned.");
            }
            SetHandIKTransformOffset();
        }

        private void SetHandIKTransformOffset()
        {
            _lastHandPositionOffset = defaultPositionOffset;
            _lastHandRotationOffset = defaultRotationOffset;
            handIKTarget.transform.localPosition = IKPositionOffset;
            handIKTarget.transform.localRotation = Quaternion.Euler(IKRotationOffset);

        }

        public void UpdateFromInput(Transform inputOrigin,Vector3 inputPosition,Quaternion inputRotation, HandTrackingMode trackingMode)
        {
            // Expresses the input pose in inputOrigin's space and uses it as this transform's
            // local pose, so the hand sits relative to its parent as the input sits relative to
            // the origin.
            transform.localPosition = inputOrigin.transform.InverseTransformPoint(inputPosition);
            transform.localRotation = Quaternion.Inverse(inputOrigin.transform.rotation) * inputRotation;

            if (trackingMode == HandTrackingMode.FingerTracking)
            {
                // Rotation comes first, so the position offset is applied along the
                // already-corrected hand axes; this offset applies only in finger tracking mode.
                transform.rotation *= Quaternion.Euler(inputRotationOffset);
                transform.position += transform.rotation * inputPositionOffset;
            }
        }

        public void UpdateHandPhysic()
        {
            // Does nothing unless both the physics object and the IK target are assigned.
            if (handPhysicsObject == null || handIKTarget == null)
                return;

            handPhysicsObject.UpdateFromInput(transform.position, transform.rotation);
        }
    }
}
