/*
 * Tags a GameObject as the head, left hand or right hand through an enum set in the inspector.
 */
using UnityEngine;

namespace Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices
{
	public class XRObjectIdentifier : MonoBehaviour
	{
		public enum ControllerType
		{
			Head = 0,
			LeftHand = 1,
			RightHand = 2
		}

		public ControllerType Type;
	}

}
