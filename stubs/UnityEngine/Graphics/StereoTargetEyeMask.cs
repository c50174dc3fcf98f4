// Stand-in for UnityEngine.StereoTargetEyeMask.
namespace UnityEngine
{
    [System.Flags]
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
}
