// Stand-in for Unity.Mathematics' quaternion: a unit quaternion (x, y, z, w) in a float4, with real rotation math.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        public quaternion(float3x3 m)
        {
            float3 u = m.c0, v = m.c1, w = m.c2;
            float tr = u.x + v.y + w.z;
            float4 q;
            if (tr > 0f)
            {
                float s = math.sqrt(tr + 1f) * 2f;
                q = new float4((v.z - w.y) / s, (w.x - u.z) / s, (u.y - v.x) / s, 0.25f * s);
            }
            else if (u.x > v.y && u.x > w.z)
            {
                float s = math.sqrt(1f + u.x - v.y - w.z) * 2f;
                q = new float4(0.25f * s, (v.x + u.y) / s, (w.x + u.z) / s, (v.z - w.y) / s);
            }
            else if (v.y > w.z)
            {
                float s = math.sqrt(1f + v.y - u.x - w.z) * 2f;
                q = new float4((v.x + u.y) / s, 0.25f * s, (w.y + v.z) / s, (w.x - u.z) / s);
            }
            else
            {
                float s = math.sqrt(1f + w.z - u.x - v.y) * 2f;
                q = new float4((w.x + u.z) / s, (w.y + v.z) / s, 0.25f * s, (u.y - v.x) / s);
            }
            value = math.normalizesafe(q, new float4(0f, 0f, 0f, 1f));
        }

        public quaternion(float4x4 m) : this(new float3x3(m.c0.xyz, m.c1.xyz, m.c2.xyz)) { }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            math.sincos(0.5f * angle, out float s, out float c);
            return new quaternion(new float4(axis * s, c));
        }

        public static quaternion RotateX(float angle) { math.sincos(0.5f * angle, out float s, out float c); return new quaternion(s, 0f, 0f, c); }
        public static quaternion RotateY(float angle) { math.sincos(0.5f * angle, out float s, out float c); return new quaternion(0f, s, 0f, c); }
        public static quaternion RotateZ(float angle) { math.sincos(0.5f * angle, out float s, out float c); return new quaternion(0f, 0f, s, c); }

        /// <summary>Rotation about X, then Y, then Z (angles in radians).</summary>
        public static quaternion EulerXYZ(float x, float y, float z) => math.mul(RotateZ(z), math.mul(RotateY(y), RotateX(x)));
        public static quaternion EulerXYZ(float3 xyz) => EulerXYZ(xyz.x, xyz.y, xyz.z);
        /// <summary>Rotation about Z, then X, then Y: the order Unity's Quaternion.Euler uses.</summary>
        public static quaternion EulerZXY(float x, float y, float z) => math.mul(RotateY(y), math.mul(RotateX(x), RotateZ(z)));
        public static quaternion EulerZXY(float3 xyz) => EulerZXY(xyz.x, xyz.y, xyz.z);
        public static quaternion Euler(float3 xyz) => EulerZXY(xyz);
        public static quaternion Euler(float x, float y, float z) => EulerZXY(x, y, z);

        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return new quaternion(new float3x3(t, math.cross(forward, t), forward));
        }

        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float forwardLengthSq = math.dot(forward, forward);
            float upLengthSq = math.dot(up, up);
            forward *= math.rsqrt(forwardLengthSq);
            up *= math.rsqrt(upLengthSq);
            float3 t = math.cross(up, forward);
            float tLengthSq = math.dot(t, t);
            t *= math.rsqrt(tLengthSq);
            float mn = math.min(math.min(forwardLengthSq, upLengthSq), tLengthSq);
            float mx = math.max(math.max(forwardLengthSq, upLengthSq), tLengthSq);
            bool accept = mn > 1e-35f && mx < 1e35f && math.isfinite(forwardLengthSq) && math.isfinite(upLengthSq) && math.isfinite(tLengthSq);
            return accept ? new quaternion(new float3x3(t, math.cross(forward, t), forward)) : identity;
        }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        /// <summary>
        /// Hash values vary between runs because the float4 hash is built with HashCode.Combine,
        /// unlike the run-stable math.hash in Unity.Mathematics.
        /// </summary>
        public override int GetHashCode() => value.GetHashCode();
        /// <summary>
        /// Components are printed without the f suffix that Unity.Mathematics appends, as
        /// "quaternion(0, 0, 0, 1)" rather than "quaternion(0f, 0f, 0f, 1f)".
        /// </summary>
        public override string ToString() => $"quaternion({value.x}, {value.y}, {value.z}, {value.w})";
    }
}
