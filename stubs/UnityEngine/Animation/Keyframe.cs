// Stand-in for UnityEngine.Keyframe.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public float inWeight, outWeight;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = inWeight = outWeight = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value) { this.inTangent = inTangent; this.outTangent = outTangent; }
    }
}
