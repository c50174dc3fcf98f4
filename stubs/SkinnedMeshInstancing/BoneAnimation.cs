// Stand-in for the GPU skinned-mesh instancing library's BoneAnimation: one bone's baked track, 10 floats a frame.
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class BoneAnimation
    {
        public float[] data;
        public int StartDataIndex;

        public void Init(int frameCount, float length) => data = new float[10 * frameCount];

        /// <summary>Frame <paramref name="frame"/> takes position xyz, rotation xyzw, scale xyz of the bone's local pose.</summary>
        public void Set(Transform bone, int frame)
        {
            int i = StartDataIndex + 10 * frame;
            Vector3 p = bone.localPosition, s = bone.localScale;
            Quaternion r = bone.localRotation;
            data[i] = p.x; data[i + 1] = p.y; data[i + 2] = p.z;
            data[i + 3] = r.x; data[i + 4] = r.y; data[i + 5] = r.z; data[i + 6] = r.w;
            data[i + 7] = s.x; data[i + 8] = s.y; data[i + 9] = s.z;
        }
    }
}
