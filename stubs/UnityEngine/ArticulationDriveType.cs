// Stand-in for UnityEngine.ArticulationDriveType.
namespace UnityEngine
{
    public enum ArticulationDriveType { Force, Acceleration, Target, Velocity }
}
