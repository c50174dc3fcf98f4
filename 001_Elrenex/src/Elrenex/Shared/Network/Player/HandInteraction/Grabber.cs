using UnityEngine;

namespace Elrenex.Shared.Network.Player.HandInteraction
{
    /// <summary>
    /// A networked player's hand: it follows the hand pose from the input and moves the avatar's IK hand target
    /// (its visual) with it; IsGrabbing tells whether it holds something.
    /// </summary>
    public class Grabber : MonoBehaviour
    {
        private Transform _visual;

        public bool IsGrabbing { get; set; }

        public void SetVisual(Transform visual)
        {
            _visual = visual;
        }

        public void SetPositionAndRotationTarget(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
            if (_visual != null) _visual.SetPositionAndRotation(position, rotation);
        }
    }
}
