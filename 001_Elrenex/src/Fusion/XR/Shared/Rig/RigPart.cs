using UnityEngine;

namespace Fusion.XR.Shared.Rig {
	/// <summary>
	/// Type of player body items (used in networked messages).
	/// </summary>
	public enum RigPart {
		None, // In this enum to avoid a 0 init value on the field of the network struct
		/// <summary>
		/// Values are positional, so inserting or reordering members changes the numbers sent in
		/// networked messages.
		/// </summary>
		Headset,
		LeftController,
		RightController,
		Undefined // for those who implement <see cref="ITransformPropertiesProcessor"/> and use <see cref="TransformSynchronizerAuthority.HandleChange(Transform, bool)"/>
	}
}
