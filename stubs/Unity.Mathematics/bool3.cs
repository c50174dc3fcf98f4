// Stand-in for Unity.Mathematics' bool3: a 3-component bool vector (result of vector comparisons).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool3 : IEquatable<bool3>
    {
        public bool x;
        public bool y;
        public bool z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator bool3(bool v) => new bool3(v, v, v);
        public static bool3 operator &(bool3 a, bool3 b) => new bool3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static bool3 operator |(bool3 a, bool3 b) => new bool3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static bool3 operator ^(bool3 a, bool3 b) => new bool3(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z);
        public static bool3 operator !(bool3 a) => new bool3(!a.x, !a.y, !a.z);
        public static bool3 operator ==(bool3 a, bool3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(bool3 a, bool3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public bool Equals(bool3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is bool3 v && Equals(v);
        /// <summary>
        /// The hash comes from HashCode.Combine, so its values differ from Unity's, which hashes
        /// through math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }
}
