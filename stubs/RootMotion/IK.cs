// Stand-in for FinalIK's IK component base: updates its solver after animation each frame.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class IK : MonoBehaviour
    {
        public bool fixTransforms = true;

        public abstract IKSolver GetIKSolver();

        protected virtual void LateUpdate() => GetIKSolver()?.Update();
    }
}
