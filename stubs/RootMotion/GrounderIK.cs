// Stand-in for FinalIK's GrounderIK: grounds the given leg IKs; settings only here.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class GrounderIK : MonoBehaviour
    {
        public Grounding solver = new Grounding();
        public IK[] legs = new IK[0];
        public Transform pelvis;
        public Transform characterRoot;
        public float rootRotationSpeed = 5f;
        public float maxRootRotationAngle = 45f;
        public float weight = 1f;
    }
}
