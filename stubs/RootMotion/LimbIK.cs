// Stand-in for FinalIK's LimbIK component.
namespace RootMotion.FinalIK
{
    public class LimbIK : IK
    {
        public IKSolverLimb solver = new IKSolverLimb();

        public override IKSolver GetIKSolver() => solver;
    }
}
