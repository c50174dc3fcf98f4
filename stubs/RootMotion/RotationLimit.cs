// Stand-in for FinalIK's RotationLimit: a joint limit applied on demand; the stand-in keeps the rotation.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class RotationLimit : MonoBehaviour
    {
        public int AppliedCount { get; private set; }

        public bool Apply()
        {
            AppliedCount++;
            return false;
        }
    }
}
