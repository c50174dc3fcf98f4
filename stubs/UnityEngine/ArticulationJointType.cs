// Stand-in for UnityEngine.ArticulationJointType.
namespace UnityEngine
{
    public enum ArticulationJointType { FixedJoint, PrismaticJoint, RevoluteJoint, SphericalJoint }
}
