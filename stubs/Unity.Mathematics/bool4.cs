// Stand-in for Unity.Mathematics' bool4: a 4-component bool vector (result of vector comparisons).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool4 : IEquatable<bool4>
    {
        public bool x;
        public bool y;
        public bool z;
        public bool w;
        public bool4(bool x, bool y, bool z, bool w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator bool4(bool v) => new bool4(v, v, v, v);
        public static bool4 operator &(bool4 a, bool4 b) => new bool4(a.x & b.x, a.y & b.y, a.z & b.z, a.w & b.w);
        public static bool4 operator |(bool4 a, bool4 b) => new bool4(a.x | b.x, a.y | b.y, a.z | b.z, a.w | b.w);
        public static bool4 operator ^(bool4 a, bool4 b) => new bool4(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z, a.w ^ b.w);
        public static bool4 operator !(bool4 a) => new bool4(!a.x, !a.y, !a.z, !a.w);
        public static bool4 operator ==(bool4 a, bool4 b) => new bool4(a.x == b.x, a.y == b.y, a.z == b.z, a.w == b.w);
        public static bool4 operator !=(bool4 a, bool4 b) => new bool4(a.x != b.x, a.y != b.y, a.z != b.z, a.w != b.w);
        public bool Equals(bool4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is bool4 v && Equals(v);
        /// <summary>
        /// The hash comes from HashCode.Combine, so its values differ from Unity's, which hashes
        /// through math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }
}
