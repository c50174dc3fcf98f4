using UnityEngine;
using UnityEngine.Events;
using Fusion;
using System.Text;
using UnityEngine.Serialization;

namespace Elrenex._App.Shared.InteractionSystem
{
	[RequireComponent(typeof(Hotspot))]
	public abstract partial class GrabbableBase : NetworkBehaviour, IInteractable
	{
		protected abstract Transform _bodyTransform { get; }
		protected abstract Transform _interpolationTarget { get; }
		public abstract Quaternion GetBodyRotation();
		public abstract float GetBodyMass();

		public Hotspot Hotspot { get; private set; }
		protected InteractableBase _interactable => Hotspot.Interactable;
		protected BodyProperties _grabbableBody;

		// Grabbing
		[SerializeField]
		public Transform FixedGrabPoint;
		[WarnIf(nameof(SetCenterOfMassToGrabPoint), true, "Make sure only one hotspot has this setting enabled at a time. Multiple hotspots are not supported ouf of the box.")]
		[FormerlySerializedAs("SetCenterOfGravityToGrabPoint")]
		public bool SetCenterOfMassToGrabPoint;
		/// <summary>
		/// Networked so every peer knows which hand holds this hotspot. Null means it is not
		/// grabbed.
		/// </summary>
		[HideInInspector][Networked][UnityEngine.SerializeField] protected HandTool CurrentHandTool { get; set; }
		[SerializeField] private AnimationClip HandPoseClip;

		/// <summary>
		/// Soft-snap will push the hand into its grab-position over few frames.
		/// </summary>
		float _softsnapLerp = 0;

		public UnityAction PreTrackCallback;
		public UnityAction PostTrackCallback;

		/// <summary>
		/// Tracking method for translation. Default is true.
		/// </summary>
		public bool TrackTranslation = true;

		/// <summary>
		/// Tracking method for rotation. Default is true.
		/// </summary>
		public bool TrackRotation = true;

		public delegate Quaternion RotationDelegate(bool render = false);

		public RotationDelegate GetRotationMethod { get; set; }

		/// <summary>
		/// Teleport the object to the hand when grabbing with a FixedGrabPoint set.
		/// </summary>
		[DrawIf("FixedGrabPoint")]
		[Tooltip("Teleport the object to the hand when grabbing with a FixedGrabPoint set.")]
		public bool TeleportToFixedGrabPoint = true;

		protected virtual void Awake()
		{
			Hotspot = GetComponent<Hotspot>();
			_grabbableBody = GetComponentInParent<BodyProperties>();
			GetRotationMethod = GetTargetRotation;
			GetGrabAndTargetPositionMethod = GetGrabAndTargetPositions;
		}

		public virtual void StartInteraction(HandTool tool, Hotspot hotspot)
		{
			if (tool == null) return;

			CurrentHandTool = tool;

			tool.GrabbableHotspot = this;

			// Soft-snap starts only on forward ticks, so resimulation does not restart the
			// animation.
			if (Runner.IsForward) _softsnapLerp = 1f;

			// Init target grab point on which grabbing hand will be attached. If FixedGrabPoint is used, override the grab point.
			CurrentGrabPoint = GetGrabPoint(CurrentHandTool);

			// The object moves to the hand's grab point before the centre of mass and tool count
			// are updated.
			if (FixedGrabPoint && TeleportToFixedGrabPoint)
			{
				var grabPoint = CurrentHandTool.GetGrabTuple(true);
				TeleportTo(grabPoint.Item1, GetTargetRotation(false));
			}

			// Custom hand-pose
			SetGrabPose(CurrentHandTool);

			// This must come before BeginGrab, whose UpdateSettings applies the centre of mass; it
			// also resets it when the count is 0.
			if (SetCenterOfMassToGrabPoint) _grabbableBody.SetCenterOfMass(CurrentGrabPoint.LocalPoint);

			// Update grabbable's total interacting tools and center off mass.
			_grabbableBody.BeginGrab();
		}

		public virtual void StopInteraction(HandTool tool, Hotspot hotspot)
		{
			// Clears the link only when the tool still points at this hotspot, so a newer grab
			// keeps its link.
			if (tool.GrabbableHotspot == this) tool.GrabbableHotspot = null;

			CurrentHandTool = null;

			// Update grabbable's total interacting tools and reset center of mass. 
			_grabbableBody.EndGrab();

			// Apply grab angular velocity
			SetBodyAngularVelocity(GetAverageAngularVelocity());
		}

		[Networked, Capacity(10)] private NetworkArray<Vector3> _angularVelocityBuffer { get; }
		[Networked, Capacity(10)] private NetworkArray<Vector3> _linearVelocityBuffer { get; }

		public Vector3 GetAverageAngularVelocity()
		{
			var avgAngularVelocity = Vector3.zero;
			foreach (var angVel in _angularVelocityBuffer) avgAngularVelocity += angVel;

			// Divides by capacity, not by ticks filled: 3 filled slots of 10 give 30 % of their
			// mean.
			avgAngularVelocity /= _angularVelocityBuffer.Length;
			return avgAngularVelocity;
		}

		public Vector3 GetAverageLinearVelocity()
		{
			var avgLinearVelocity = Vector3.zero;
			foreach (var linAngVel in _linearVelocityBuffer) avgLinearVelocity += linAngVel;

			avgLinearVelocity /= _linearVelocityBuffer.Length;
			return avgLinearVelocity;
		}

		private void SetGrabPose(HandTool hand)
		{
			if (hand == null || hand.NetworkHand == null) return;
		}

		/// Function to determine the target rotation of the object when tracking rotation.
		/// This can be set if custom behaviour is needed, ie: rotating the grabbing hand to grab the object from different angles.
		public virtual Quaternion GetTargetRotation(bool render = false)
		{
			return CurrentHandTool.GetGrabTuple(render).Item2 * CurrentGrabPoint.LocalRotation;
		}

		public virtual (Vector3, Vector3) GetGrabAndTargetPositions(bool render = false)
		{
			(Vector3, Vector3) result;
			result.Item1 = CurrentHandTool.GetGrabTuple(render).Item1;
			result.Item2 = GetBodyPosition() + (GetBodyRotation() * CurrentGrabPoint.LocalPoint);
			return result;
		}

		protected virtual GrabPoint GetGrabPoint(HandTool tool)
		{
			// in case FixedGrabPoint is defined.
			if (FixedGrabPoint)
			{
				// Rotate items by 180 degrees on its local y if hand colliders has been scaled down (for left hand)
				var rotation = Quaternion.Inverse(FixedGrabPoint.localRotation);
				var scaling = tool.HandColliders.localScale.x;
				rotation.y *= scaling;
				rotation.z *= scaling;

				return new GrabPoint
				{
					LocalPoint = Vector3.Scale(tool.HandColliders.localScale, FixedGrabPoint.localPosition),
					LocalRotation = rotation,
					LocalHandRotation = Quaternion.Inverse(rotation),
				};
			}

			// The transform is synced from the rigidbody first so the closest point is measured
			// against the current physics pose.
			if (Hotspot.Interactable.NetworkRigidbody != null) Hotspot.Interactable.Rigidbody.SyncBackToTransform();

			var colliderClosestPoint = Hotspot.GetClosestPoint(tool.InteractionCenter.position);

			return new GrabPoint
			{
				LocalPoint = _bodyTransform.InverseTransformPoint(colliderClosestPoint),
				LocalRotation = Quaternion.Inverse(tool.InteractionCenter.rotation) * _bodyTransform.rotation,
				LocalHandRotation = Quaternion.Inverse(_bodyTransform.rotation) * tool.InteractionCenter.rotation,
			};
		}

		protected bool OnlyOneToolIsInteracting()
		{
			return Hotspot.Interactable.InteractingToolsCount == 1;
		}

		protected virtual float GetToolCountFactor()
		{
			// The object might be grabbed by 2 hands. Apply 1/n multiplier in this scenario.
			return 1f / Hotspot.Interactable.InteractingToolsCount;
		}

		/// <summary>
		/// Track position and rotation with defined multipliers and velocity extrapolation.
		///  Use multipliers for multi-hand grabbing.
		///  velocityFactor modifies how the object glides to 
		/// </summary>
		public virtual void Track()
		{
			PreTrackCallback?.Invoke();

			var toolCountFactor = GetToolCountFactor();

			// Grabbing
			var posTuple = GetGrabAndTargetPositionMethod(false);

			// Do physics
			var grabbableSettings = _grabbableBody.GetGrabbableSettings();

			if (TrackRotation)
			{
				// Track object rotation.
				DoTrackRotation((GetRotationMethod(false)), toolCountFactor * CurrentHandTool.GrabAngularForceMultiplier, grabbableSettings.TorqueExtrapolation);

				// continually update average angular Velocity
				_angularVelocityBuffer.Set(Runner.Tick % _angularVelocityBuffer.Length, GetBodyAngularVelocity());
			}

			if (TrackTranslation)
			{
				// Track object position.
				DoTrackPosition(posTuple.Item1, posTuple.Item2, toolCountFactor * CurrentHandTool.GrabForceMultiplier * grabbableSettings.VelocityExtrapolation, grabbableSettings.VelocityExtrapolation);

				// continually update average linear Velocity
				_linearVelocityBuffer.Set(Runner.Tick % _linearVelocityBuffer.Length, GetBodyVelocity());
			}


			PostTrackCallback?.Invoke();
		}

		/// <summary>
		/// The center of mass of the object is used for tracking position. The difference between the grab point and the current velocity is used to track the object.
		/// </summary>
		public void DoTrackPosition(Vector3 targetPosition, Vector3 grabPosition, float factor, float velocityCounterFactor = 2)
		{
			var positionError = targetPosition - grabPosition;
			// Error is capped at 1 unit, so a far hand cannot cause an unlimited force.
			positionError = Vector3.ClampMagnitude(positionError, 1);

			DoForceAtPosition(positionError.ModifyForceWithMassCurrentValue(GetBodyVelocity(), GetBodyMass(), Runner.DeltaTime, velocityCounterFactor) * factor, grabPosition);
		}

		/// <summary>
		/// Rotation of the object is used for tracking rotation and the torque is used to apply the velocity to it.
		/// </summary>
		public void DoTrackRotation(Quaternion targetRotation, float factor, float velocityCounterFactor = 1)
		{
			DoTorque((GetBodyRotation().GetAngularVelocity(targetRotation))
					.ModifyForceWithMassCurrentValue(GetBodyAngularVelocity(), GetBodyMass(), Runner.DeltaTime, velocityCounterFactor)
				* factor);
		}

		public override void Render()
		{
			if (CurrentHandTool == null || CurrentHandTool.NetworkHand == null) return;

			// Soft-snapping
			_softsnapLerp = Mathf.MoveTowards(_softsnapLerp, 0, Time.deltaTime * 3);
			// Cubing makes the snap ease out: 0.5 becomes 0.125, so the hand leaves its tracked
			// pose quickly.
			var lerpCache = _softsnapLerp * _softsnapLerp * _softsnapLerp;

			UpdateObjectRenderPose();

			// Get hand render pose relative to object.
			var handInterpolationPose = GetTargetHandPose(_interpolationTarget);

			// Set hand render pose based on lerp cache. If at full
			// power, this is completely ignored and the hand will be
			// placed in the interpolated pose instead.
			var handTransform = CurrentHandTool.NetworkHand.XRObject.TransformObject;

			// When lerpCache is 1 the hand stays where it is tracked. When it is 0 it sits exactly
			// at the grab pose on the object.
			handTransform.position = Vector3.Lerp(handInterpolationPose.position, handTransform.position, lerpCache);
			handTransform.rotation = Quaternion.Slerp(handInterpolationPose.rotation, handTransform.rotation, lerpCache);
		}

		protected virtual void UpdateObjectRenderPose()
		{
		}

		public Pose GetTargetHandPose()
		{
			return GetTargetHandPose(_interpolationTarget);
		}

		/// <summary>
		/// LocalHandRotation is used instead of LocalRotation, because the hand's rotation is
		/// relative to the object, the reverse direction.
		/// </summary>
		protected Pose GetTargetHandPose(Transform relativeTo)
		{
			return new Pose(
				relativeTo.TransformPoint(CurrentGrabPoint.LocalPoint),
				relativeTo.rotation * CurrentGrabPoint.LocalHandRotation);
		}

		public GrabPoint GetGrabPoint()
		{
			return CurrentGrabPoint;
		}

		public abstract void SetFrozen(bool value);

		protected abstract void SetBodyUseGravity(bool value);
		protected abstract void ResetVelocities();
		/// <summary>
		///     Called by PlayerTeleport method
		/// </summary>
		public virtual void OnGrabbingHandTeleported(Vector3 delta) { }
		public virtual void DebugLog(StringBuilder sb) { }
	}
}
