// Stand-in for XR Hands' XRHandJointID: the hand joints in the package's order.
namespace UnityEngine.XR.Hands
{
    public enum XRHandJointID
    {
        Invalid = 0, BeginMarker = 1, Wrist = 1, Palm,
        ThumbMetacarpal, ThumbProximal, ThumbDistal, ThumbTip,
        IndexMetacarpal, IndexProximal, IndexIntermediate, IndexDistal, IndexTip,
        MiddleMetacarpal, MiddleProximal, MiddleIntermediate, MiddleDistal, MiddleTip,
        RingMetacarpal, RingProximal, RingIntermediate, RingDistal, RingTip,
        LittleMetacarpal, LittleProximal, LittleIntermediate, LittleDistal, LittleTip,
        EndMarker
    }
}
