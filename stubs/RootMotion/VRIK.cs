// Stand-in for FinalIK's VRIK: the body references and the VR solver.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : IK
    {
        public class References
        {
            public Transform root, pelvis, spine, chest, neck, head;
            public Transform leftShoulder, leftUpperArm, leftForearm, leftHand;
            public Transform rightShoulder, rightUpperArm, rightForearm, rightHand;
            public Transform leftThigh, leftCalf, leftFoot, leftToes;
            public Transform rightThigh, rightCalf, rightFoot, rightToes;
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();

        public override IKSolver GetIKSolver() => solver;
    }
}
