// Stand-in for FinalIK's TwistSolver: one bone's twist-relax settings.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class TwistSolver
    {
        public Transform transform;
        public float weight = 1f;
        public float parentChildCrossfade = 0.5f;
    }
}
