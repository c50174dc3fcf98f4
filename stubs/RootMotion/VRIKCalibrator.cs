// Stand-in for FinalIK's VRIKCalibrator: binds VRIK's head and hand targets to the tracked objects.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public static class VRIKCalibrator
    {
        public static void CalibrateHead(VRIK ik, Transform centerEyeAnchor, Vector3 anchorPositionOffset, Vector3 anchorRotationOffset)
        {
            ik.solver.spine.headTarget = centerEyeAnchor;
        }

        public static void CalibrateHands(VRIK ik, Transform leftHandAnchor, Transform rightHandAnchor, Vector3 anchorPositionOffset, Vector3 anchorRotationOffset)
        {
            ik.solver.leftArm.target = leftHandAnchor;
            ik.solver.rightArm.target = rightHandAnchor;
        }
    }
}
