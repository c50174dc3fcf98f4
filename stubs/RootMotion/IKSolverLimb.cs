// Stand-in for FinalIK's IKSolverLimb: a three-bone chain with its goal and bend settings.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolverLimb : IKSolver
    {
        public enum BendModifier { Animation, Target, Parent, Arm, Goal }

        public AvatarIKGoal goal;
        public BendModifier bendModifier;
        public Vector3 bendNormal = Vector3.right;
        public Point bone1 = new Point(), bone2 = new Point(), bone3 = new Point();
        public Transform root;

        public bool SetChain(Transform bone1, Transform bone2, Transform bone3, Transform root)
        {
            this.bone1.transform = bone1;
            this.bone2.transform = bone2;
            this.bone3.transform = bone3;
            this.root = root;
            return bone1 != null && bone2 != null && bone3 != null;
        }
    }
}
