// Stand-in for XR Hands' JointToTransformReference: which transform a joint drives.
using System;

namespace UnityEngine.XR.Hands
{
    [Serializable]
    public class JointToTransformReference
    {
        public XRHandJointID xrHandJointID { get; set; }
        public Transform jointTransform { get; set; }
    }
}
