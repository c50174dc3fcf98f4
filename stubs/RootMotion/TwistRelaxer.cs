// Stand-in for FinalIK's TwistRelaxer: the twist solvers run after an IK pass.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class TwistRelaxer : MonoBehaviour
    {
        public IK ik;
        public TwistSolver[] twistSolvers = new TwistSolver[0];
    }
}
