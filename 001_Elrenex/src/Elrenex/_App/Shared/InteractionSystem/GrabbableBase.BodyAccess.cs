using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
	/// <summary>
	/// The grab point and the body access each kind of grabbable implements.
	/// </summary>
	public abstract partial class GrabbableBase
	{
		public delegate (Vector3, Vector3) GrabAndTargetPositionDelegate(bool render = false);

		/// <summary>
		/// Where the current hand holds this object; set when the grab starts.
		/// </summary>
		[Fusion.Networked] public GrabPoint CurrentGrabPoint { get; protected set; }

		public GrabAndTargetPositionDelegate GetGrabAndTargetPositionMethod { get; set; }

		public abstract Vector3 GetBodyPosition();
		protected abstract Vector3 GetBodyVelocity();
		protected abstract Vector3 GetBodyAngularVelocity();
		protected abstract void SetBodyLinearVelocity(Vector3 value);
		protected abstract void SetBodyAngularVelocity(Vector3 value);
		public abstract void DoForceAtPosition(Vector3 force, Vector3 point);
		public abstract void DoTorque(Vector3 torque);
		public abstract void TeleportTo(Vector3 position, Quaternion rotation);
	}
}
