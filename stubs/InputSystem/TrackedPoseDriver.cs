// Stand-in for the Input System's TrackedPoseDriver (UnityEngine.InputSystem.XR): writes a tracked pose onto its transform.
namespace UnityEngine.InputSystem.XR
{
    public class TrackedPoseDriver : MonoBehaviour
    {
        public enum TrackingType { RotationAndPosition, RotationOnly, PositionOnly }

        public TrackingType trackingType { get; set; } = TrackingType.RotationAndPosition;

        /// <summary>Applies a pose read from the device, as the driver does each update.</summary>
        public void ApplyPose(Vector3 position, Quaternion rotation) => SetLocalTransform(position, rotation);

        protected virtual void SetLocalTransform(Vector3 newPosition, Quaternion newRotation)
        {
            if (trackingType != TrackingType.PositionOnly) transform.localRotation = newRotation;
            if (trackingType != TrackingType.RotationOnly) transform.localPosition = newPosition;
        }
    }
}
