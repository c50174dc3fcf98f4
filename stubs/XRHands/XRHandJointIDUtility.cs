// Stand-in for XR Hands' XRHandJointIDUtility: joint id to and from a zero-based index.
namespace UnityEngine.XR.Hands
{
    public static class XRHandJointIDUtility
    {
        public static int ToIndex(this XRHandJointID jointId) => (int)jointId - 1;
        public static XRHandJointID FromIndex(int index) => (XRHandJointID)(index + 1);
    }
}
