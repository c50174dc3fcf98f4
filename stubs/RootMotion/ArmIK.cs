// Stand-in for FinalIK's ArmIK component.
namespace RootMotion.FinalIK
{
    public class ArmIK : IK
    {
        public IKSolverArm solver = new IKSolverArm();

        public override IKSolver GetIKSolver() => solver;
    }
}
