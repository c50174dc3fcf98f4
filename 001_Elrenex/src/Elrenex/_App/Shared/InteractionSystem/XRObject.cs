/*
 * Drives a tracked XR object's rigidbody toward input poses with forces and separately smooths a
 * visual transform toward the tracked pose. UpdateFromInput pushes the body each network tick and
 * records TargetError on forward ticks. UpdateRender lerps TransformObject toward the target,
 * easing off while the body touches something. While a grabbable is held, both defer to the
 * hotspot's hand pose. ResetPosition teleports the body when it drifts too far, sphere-casting
 * from the head so the new position stays in front of geometry.
 */
using Fusion;
using Fusion.Addons.Physics;
using Elrenex.Shared.Network.Player;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;
namespace Elrenex._App.Shared.InteractionSystem
{
    [RequireComponent(typeof(Rigidbody))]
    public class XRObject : NetworkBehaviour
    {
        public Rigidbody Body { get; private set; }
        public NetworkRigidbody3D NetworkBody { get { return _networkBody; } }
        /// <summary>
        /// _contactLerp falls at 10 per second during contact and rises at 5 per second after it.
        /// At 60 fps it goes from 1 to 0 in about 6 frames and back in about 12.
        /// </summary>
        private readonly float CONTACT_LERP_SPEED = 10;
        private readonly float CONTACT_LOSS_LERP_SPEED = 5;
        /// <summary>
        /// Weight of the tracked pose in UpdateRender: 1 snaps TransformObject to the target and 0
        /// leaves it in place. It starts at 0, so after spawn it climbs toward 1.
        /// </summary>
        private float _contactLerp;
        [SerializeField]
        public Transform TransformObject;

        [SerializeField]
        private bool OverrideXRPositionWhenNotColliding = true;

        [SerializeField]
        private bool MoveToInteractableWhenHolding = true;

        [SerializeField]
        public NetworkHandIK networkHandIK;
        public Vector3 TargetError { get; private set; }

        BodyProperties _grabbableBody;

        NetworkRigidbody3D _networkBody;
        void Awake()
        {
            _grabbableBody = GetComponent<BodyProperties>();
            _renderer = GetComponentInChildren<Renderer>();
            Body = GetComponent<Rigidbody>();
            _networkBody = GetComponent<NetworkRigidbody3D>();
            // Lifts Unity's angular velocity clamp so the torque from UpdateFromInput can turn the
            // body as fast as it needs.
            Body.maxAngularVelocity = float.PositiveInfinity;
            _networkHand = GetComponent<NetworkHandController>();
        }
        /// <summary>
        /// True only when a valid NetworkHandController on this object has a grabbable hotspot.
        /// Without that component, _networkHand is null and this is false.
        /// </summary>
        public bool HasInteractableInHand()
        {
            return _networkHand != null && _networkHand.Object != null && _networkHand.Object.IsValid
                && _networkHand.HandTool.GrabbableHotspot != null;
        }
        private float _LastContactTime;
        /// <summary>
        /// _LastContactTime is a deadline: contact counts until 0.1 s after the last
        /// OnCollisionStay.
        /// </summary>
        bool IsInContact()
        {
            return _LastContactTime > Time.realtimeSinceStartup;
        }
        Renderer _renderer;
        Material _material;
        NetworkHandController _networkHand;
        public void UpdateRender(Transform target)
        {
            if (target == null)
            {
                return;
            }
            if (!OverrideXRPositionWhenNotColliding)
            {
                return;
            }
            // While holding, the body's transform snaps to the hotspot pose and TransformObject is
            // left as it is.
            if (MoveToInteractableWhenHolding && HasInteractableInHand())
            {
                var handPose = _networkHand.HandTool.GrabbableHotspot.GetTargetHandPose();
                Body.transform.position = handPose.position;
                Body.transform.rotation = handPose.rotation;
                return;
            }
            if (IsInContact() || HasInteractableInHand())
            {
                _contactLerp = Mathf.MoveTowards(_contactLerp, 0, Time.deltaTime * CONTACT_LERP_SPEED);
            }
            else
            {
                _contactLerp = Mathf.MoveTowards(_contactLerp, 1, Time.deltaTime * CONTACT_LOSS_LERP_SPEED);
            }
            var newPos = target.position;
            var newRot = target.rotation;
            if (networkHandIK != null)
            {
                // The offsets apply in the target's own frame. A position offset of (0,0,0.1) on a
                // target turned 90° about Y becomes (0.1,0,0) in world space.
                newPos = target.position + target.rotation * networkHandIK.HandPositionOffset;
                newRot = target.rotation * Quaternion.Euler(networkHandIK.HandRotationOffset);
            }
            TransformObject.position = Vector3.Lerp(TransformObject.position, newPos, _contactLerp);
            TransformObject.rotation = Quaternion.Slerp(TransformObject.rotation, newRot, _contactLerp);
        }
        void OnCollisionStay(Collision collision)
        {
            // Max keeps the later deadline. Unscaled real time keeps the 0.1 s window independent
            // of timeScale.
            _LastContactTime = Mathf.Max(_LastContactTime, Time.realtimeSinceStartup + .1f);
        }
        public void UpdateFromInput(Vector3 targetPosition, Quaternion rotation)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }
            if (MoveToInteractableWhenHolding && HasInteractableInHand())
            {
                return;
            }
            if (networkHandIK != null)
            {

                targetPosition += rotation * networkHandIK.HandPositionOffset;
                rotation *= Quaternion.Euler(networkHandIK.HandRotationOffset);

            }

            Vector3 linearVelocity = targetPosition - Body.position;

            // Only forward ticks update TargetError, so resimulated ticks do not overwrite it with
            // replayed state.
            if (Runner.IsForward)
            {
                TargetError = targetPosition - Body.position;
            }

            Vector3 angularVelocity = HelperExtensions.GetAngularVelocity(Body.rotation, rotation);

            // After the helper, force is scaled by 15 × VelocityExtrapolation and torque by 0.04 ×
            // TorqueExtrapolation. With VelocityExtrapolation 1 the force is multiplied by 15.
            Body.AddForce(HelperExtensions.ModifyForceWithMassCurrentValue(linearVelocity, Body.velocity, Body.mass, Runner.DeltaTime, _grabbableBody.GetGrabbableSettings().VelocityExtrapolation) * (15 * _grabbableBody.GetGrabbableSettings().VelocityExtrapolation));
            Body.AddTorque(HelperExtensions.ModifyForceWithMassCurrentValue(angularVelocity, Body.angularVelocity, Body.mass, Runner.DeltaTime, _grabbableBody.GetGrabbableSettings().TorqueExtrapolation) * (4 * 0.01f * _grabbableBody.GetGrabbableSettings().TorqueExtrapolation));
        }
        public void ResetPosition(XRObject Head, Vector3 headPos, Vector3 targetPosition, bool forceReset = false)
        {
            var pos = Body.position;
            // The squared-distance test of 1.5 means a reset once the body is more than about 1.22
            // units from the target.
            if (forceReset || (targetPosition - pos).sqrMagnitude > 1.5f)
            {
                var runner = Head.Runner;
                if (runner == null)
                {
                    return;
                }
                var scene = runner.GetPhysicsScene();
                var direction = targetPosition - headPos;
                const float DEFAULT_THRESHOLD = 0.1f;
                var raycastExtraRadius = DEFAULT_THRESHOLD;
                // Sphere of radius 0.1 cast from the head toward the target. With the head at
                // (0,0,0), the target at (0,0,3) and a hit at (0,0,2), the new target is
                // (0,0,1.9).
                if (scene.SphereCast(headPos, raycastExtraRadius, direction, out var hit, direction.magnitude, Physics.DefaultRaycastLayers))
                {
                    targetPosition = hit.point - direction.normalized * raycastExtraRadius;
                }
                TeleportTo(targetPosition, transform.rotation);
            }
        }
        /// <summary>
        /// Keeps the network body and the hand controller in step by moving both to the same
        /// position.
        /// </summary>
        void TeleportTo(Vector3 position, Quaternion rotation)
        {
            _networkBody.Teleport(position, rotation);
            TeleportHandTo(position);
        }
        /// <summary>
        /// Does nothing when there is no NetworkHandController.
        /// </summary>
        public void TeleportHandTo(Vector3 position)
        {
            if (_networkHand != null)
            {
                _networkHand.OnTeleport(position);
            }
        }

    }
}
