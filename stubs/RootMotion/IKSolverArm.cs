// Stand-in for FinalIK's IKSolverArm: the arm chain and its weights.
namespace RootMotion.FinalIK
{
    public class IKSolverArm : IKSolver
    {
        public bool isLeft;
        public float IKRotationWeight = 1f;
        public Point chest = new Point(), shoulder = new Point(), upperArm = new Point(), forearm = new Point(), hand = new Point();
    }
}
