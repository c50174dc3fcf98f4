// Stand-in for UnityEngine.XR's XRNode: the tracked nodes.
namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }
}
