// Stand-in for UnityEngine.ArticulationDrive: a joint axis's limits, stiffness and target.
namespace UnityEngine
{
    public struct ArticulationDrive
    {
        public float lowerLimit;
        public float upperLimit;
        public float stiffness;
        public float damping;
        public float forceLimit;
        public float target;
        public float targetVelocity;
        public ArticulationDriveType driveType;
    }
}
