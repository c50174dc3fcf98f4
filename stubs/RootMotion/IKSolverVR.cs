// Stand-in for FinalIK's IKSolverVR: the full-body targets VRIK is given.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolverVR : IKSolver
    {
        public class Spine
        {
            public Transform headTarget;
            public Transform pelvisTarget;
            public float positionWeight = 1f;
            public float rotationWeight = 1f;
        }

        public class Arm
        {
            public Transform target;
            public float positionWeight = 1f;
            public float rotationWeight = 1f;
        }

        public class Leg
        {
            public Transform target;
            public float positionWeight;
            public float rotationWeight;
        }

        public class Locomotion
        {
            public enum Mode { Procedural, Animated }

            public Mode mode = Mode.Procedural;
            public float weight = 1f;
            public float stepLengthMlp = 1f;
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
        public Leg leftLeg = new Leg();
        public Leg rightLeg = new Leg();
        public Locomotion locomotion = new Locomotion();
    }
}
