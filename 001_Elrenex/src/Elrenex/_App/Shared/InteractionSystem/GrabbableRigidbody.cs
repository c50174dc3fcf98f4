/*
 * Adapts GrabbableBase's grab physics to a Unity Rigidbody found on this object or a parent.
 * Forces, torques, velocities and gravity are read and written directly on that body, while mass
 * comes from the interactable's total. Teleports go through the NetworkRigidbody3D on the body's
 * object, and the render pose code moves that component's interpolation target. Freezing switches
 * the body to kinematic.
 */
using Fusion;
using UnityEngine;
using Fusion.Addons.Physics;
using System.Text;

namespace Elrenex._App.Shared.InteractionSystem
{
    [RequireComponent(typeof(Hotspot))]
    public class GrabbableRigidbody : GrabbableBase
    {
        protected Rigidbody _body;
        protected NetworkRigidbody3D _networkRigidbody;

        protected override Transform _bodyTransform => _body.transform;

        protected override Transform _interpolationTarget => _networkRigidbody.InterpolationTarget;

        [SerializeField]
        bool UseLocalInterpolation = false;

        float _objectLerp;
        
        /// <summary>
        /// A Rigidbody must exist on this object or a parent, or the second lookup throws. Both
        /// fields are set before base.Awake, so the overridden accessors are usable from that point
        /// on.
        /// </summary>
        protected override void Awake()
        {
            _body = GetComponentInParent<Rigidbody>();
            _networkRigidbody = _body.GetComponent<NetworkRigidbody3D>();

            base.Awake();
        }

        public override void DebugLog(StringBuilder sb)
        {
            sb.Append(" grav:");
            sb.Append(_body.useGravity);
            sb.Append(" vel:");
            sb.Append(_body.velocity.ToString("0.000"));
            sb.Append(" center:");
            sb.Append(_body.centerOfMass.ToString("0.000"));
            sb.Append(" inertia:");
            sb.Append(_body.inertiaTensor.ToString("0.000"));
            sb.Append(" inertiaRot:");
            sb.Append(_body.inertiaTensorRotation.ToString("0.000"));
            sb.Append(" position:");
            sb.Append(_body.position.ToString("0.000"));
        }

        /// <summary>
        /// Blends the interpolation target toward the pose that puts the grab point on the hand.
        /// The blend fades in at 3 per second (1/3 s from 0 to 1) and out at 10 per second (0.1 s).
        /// It fades out when local interpolation is off, more than one tool holds the object, or it
        /// is touching something.
        /// </summary>
        protected override void UpdateObjectRenderPose()
        {
            if (UseLocalInterpolation == false || _interactable.InteractingToolsCount > 1 || _interactable.IsInContact())
            {
                _objectLerp = Mathf.MoveTowards(_objectLerp, 0, Time.deltaTime * 10);
            }
            else
            {
                _objectLerp = Mathf.MoveTowards(_objectLerp, 1, Time.deltaTime * 3);
            }
            
            Transform it = _networkRigidbody.InterpolationTarget;
            var (com, com2) = GetGrabAndTargetPositionMethod(true);
            Quaternion rot = GetRotationMethod(false);
            
            // Subtracting the rotated local grab point places the object so that point, rather
            // than the object's origin, lands on com.
            it.position = Vector3.Lerp(it.position, com - rot * CurrentGrabPoint.LocalPoint, _objectLerp);
            it.rotation = Quaternion.Slerp(it.rotation, rot, _objectLerp);
        }

        public override void DoForceAtPosition(Vector3 force, Vector3 point) => _body.AddForceAtPosition(force, point);

        public override void DoTorque(Vector3 torque) => _body.AddTorque(torque);

        public override Quaternion GetBodyRotation() => _body.rotation;

        public override Vector3 GetBodyPosition() => _body.position;

        protected override Vector3 GetBodyAngularVelocity() => _body.angularVelocity;

        protected override void SetBodyLinearVelocity(Vector3 value) => _body.velocity = value;

        protected override void SetBodyAngularVelocity(Vector3 value) => _body.angularVelocity = value;

        protected override Vector3 GetBodyVelocity() => _body.velocity;

        /// <summary>
        /// Mass is the interactable's total, not this Rigidbody's own mass.
        /// </summary>
        public override float GetBodyMass() => _interactable.TotalBodyMass;

        protected override void SetBodyUseGravity(bool value) => _body.useGravity = value;

        protected override void ResetVelocities()
        {
            _body.velocity = default;
            _body.angularVelocity = default;
        }

        public override void TeleportTo(Vector3 position, Quaternion rotation) => _networkRigidbody.Teleport(position, rotation);

        public override void OnGrabbingHandTeleported(Vector3 delta)
        {
            // If the body cannot be teleported, the hand drops it instead, so the object stays
            // where it is while the hand moves away.
            if (_grabbableBody.CanTeleport() == false)
            {   
                CurrentHandTool.DropHotspot();
                return;
            }
            _networkRigidbody.Teleport(delta);
        }

        public override void SetFrozen(bool value)
        {
            // Unity's Continuous mode is not supported on kinematic bodies. So the mode is
            // switched to ContinuousSpeculative before the body becomes kinematic, and back to
            // Continuous only after kinematic is cleared.
            if (value)
            {
                _body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                _body.isKinematic = true;
            }
            else
            {
                _body.isKinematic = false;
                _body.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }
        }
    }
}
