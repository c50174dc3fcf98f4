// Stand-in for Unity.Mathematics' bool2: a 2-component bool vector (result of vector comparisons).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool2 : IEquatable<bool2>
    {
        public bool x;
        public bool y;
        public bool2(bool x, bool y) { this.x = x; this.y = y; }
        public static implicit operator bool2(bool v) => new bool2(v, v);
        public static bool2 operator &(bool2 a, bool2 b) => new bool2(a.x & b.x, a.y & b.y);
        public static bool2 operator |(bool2 a, bool2 b) => new bool2(a.x | b.x, a.y | b.y);
        public static bool2 operator ^(bool2 a, bool2 b) => new bool2(a.x ^ b.x, a.y ^ b.y);
        public static bool2 operator !(bool2 a) => new bool2(!a.x, !a.y);
        public static bool2 operator ==(bool2 a, bool2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(bool2 a, bool2 b) => new bool2(a.x != b.x, a.y != b.y);
        public bool Equals(bool2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is bool2 v && Equals(v);
        /// <summary>
        /// The hash comes from HashCode.Combine, so its values differ from Unity's, which hashes
        /// through math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
    }
}
