// Stand-in for Unity.Mathematics' float3x3: a column-major 3x3 matrix (used to build rotations).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x3
    {
        public float3 c0;
        public float3 c1;
        public float3 c2;

        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }

        public float3x3(quaternion q)
        {
            float4 v = q.value;
            float4 v2 = v + v;
            uint3Helper(v, v2, out c0, out c1, out c2);
        }

        private static void uint3Helper(float4 v, float4 v2, out float3 c0, out float3 c1, out float3 c2)
        {
            float xx = v.x * v2.x, yy = v.y * v2.y, zz = v.z * v2.z;
            float xy = v.x * v2.y, xz = v.x * v2.z, yz = v.y * v2.z;
            float wx = v.w * v2.x, wy = v.w * v2.y, wz = v.w * v2.z;
            c0 = new float3(1f - (yy + zz), xy + wz, xz - wy);
            c1 = new float3(xy - wz, 1f - (xx + zz), yz + wx);
            c2 = new float3(xz + wy, yz - wx, 1f - (xx + yy));
        }
    }
}
