// Stand-in for UnityEngine.ArticulationDofLock.
namespace UnityEngine
{
    public enum ArticulationDofLock { LockedMotion, LimitedMotion, FreeMotion }
}
