// Stand-in for FinalIK's VRIK: the body references and the VR solver.
using UnityEngine;

namespace RootMotion.FinalIK
{
    /// <summary>
    /// Only the pelvis, head, hands and leg bones are filled in this stub; the spine, chest, neck,
    /// shoulders, upper arms, forearms and toes stay null, whereas FinalIK's detection fills those
    /// as well.
    /// </summary>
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

        /// <summary>Fills the body references from the Animator's humanoid bones, where it has them.</summary>
        public bool AutoDetectReferences()
        {
            var animator = GetComponentInChildren<Animator>();
            if (animator == null) return false;
            references.root = transform;
            references.pelvis = animator.GetBoneTransform(HumanBodyBones.Hips);
            references.head = animator.GetBoneTransform(HumanBodyBones.Head);
            references.leftHand = animator.GetBoneTransform(HumanBodyBones.LeftHand);
            references.rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
            references.leftThigh = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            references.leftCalf = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            references.leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
            references.rightThigh = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            references.rightCalf = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            references.rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
            return references.head != null;
        }
    }
}
