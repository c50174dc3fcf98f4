// Stand-in for Unity.Mathematics' float3: a plain 3-component float vector with real arithmetic.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;
        public static readonly float3 zero;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = v; y = v; z = v; }
        public float3(float2 xy, float z) { x = xy.x; y = xy.y; this.z = z; }
        public static implicit operator float3(float v) => new float3(v);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
        public static float3 operator +(float a, float3 b) => new float3(a + b.x, a + b.y, a + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
        public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);
        public static float3 operator %(float3 a, float3 b) => new float3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static float3 operator %(float3 a, float b) => new float3(a.x % b, a.y % b, a.z % b);
        public static float3 operator %(float a, float3 b) => new float3(a % b.x, a % b.y, a % b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator +(float3 a) => a;
        public static float3 operator ++(float3 a) => a + 1;
        public static float3 operator --(float3 a) => a - 1;
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator ==(float3 a, float b) => new bool3(a.x == b, a.y == b, a.z == b);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !=(float3 a, float b) => new bool3(a.x != b, a.y != b, a.z != b);
        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator <(float3 a, float b) => new bool3(a.x < b, a.y < b, a.z < b);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator >(float3 a, float b) => new bool3(a.x > b, a.y > b, a.z > b);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator <=(float3 a, float b) => new bool3(a.x <= b, a.y <= b, a.z <= b);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator >=(float3 a, float b) => new bool3(a.x >= b, a.y >= b, a.z >= b);
        public float2 xx { get => new float2(x, x); }
        public float3 xxx { get => new float3(x, x, x); }
        public float4 xxxx { get => new float4(x, x, x, x); }
        public float4 xxxy { get => new float4(x, x, x, y); }
        public float4 xxxz { get => new float4(x, x, x, z); }
        public float3 xxy { get => new float3(x, x, y); }
        public float4 xxyx { get => new float4(x, x, y, x); }
        public float4 xxyy { get => new float4(x, x, y, y); }
        public float4 xxyz { get => new float4(x, x, y, z); }
        public float3 xxz { get => new float3(x, x, z); }
        public float4 xxzx { get => new float4(x, x, z, x); }
        public float4 xxzy { get => new float4(x, x, z, y); }
        public float4 xxzz { get => new float4(x, x, z, z); }
        public float2 xy { get => new float2(x, y); set { x = value.x; y = value.y; } }
        public float3 xyx { get => new float3(x, y, x); }
        public float4 xyxx { get => new float4(x, y, x, x); }
        public float4 xyxy { get => new float4(x, y, x, y); }
        public float4 xyxz { get => new float4(x, y, x, z); }
        public float3 xyy { get => new float3(x, y, y); }
        public float4 xyyx { get => new float4(x, y, y, x); }
        public float4 xyyy { get => new float4(x, y, y, y); }
        public float4 xyyz { get => new float4(x, y, y, z); }
        public float4 xyzx { get => new float4(x, y, z, x); }
        public float4 xyzy { get => new float4(x, y, z, y); }
        public float4 xyzz { get => new float4(x, y, z, z); }
        public float2 xz { get => new float2(x, z); set { x = value.x; z = value.y; } }
        public float3 xzx { get => new float3(x, z, x); }
        public float4 xzxx { get => new float4(x, z, x, x); }
        public float4 xzxy { get => new float4(x, z, x, y); }
        public float4 xzxz { get => new float4(x, z, x, z); }
        public float3 xzy { get => new float3(x, z, y); set { x = value.x; z = value.y; y = value.z; } }
        public float4 xzyx { get => new float4(x, z, y, x); }
        public float4 xzyy { get => new float4(x, z, y, y); }
        public float4 xzyz { get => new float4(x, z, y, z); }
        public float3 xzz { get => new float3(x, z, z); }
        public float4 xzzx { get => new float4(x, z, z, x); }
        public float4 xzzy { get => new float4(x, z, z, y); }
        public float4 xzzz { get => new float4(x, z, z, z); }
        public float2 yx { get => new float2(y, x); set { y = value.x; x = value.y; } }
        public float3 yxx { get => new float3(y, x, x); }
        public float4 yxxx { get => new float4(y, x, x, x); }
        public float4 yxxy { get => new float4(y, x, x, y); }
        public float4 yxxz { get => new float4(y, x, x, z); }
        public float3 yxy { get => new float3(y, x, y); }
        public float4 yxyx { get => new float4(y, x, y, x); }
        public float4 yxyy { get => new float4(y, x, y, y); }
        public float4 yxyz { get => new float4(y, x, y, z); }
        public float3 yxz { get => new float3(y, x, z); set { y = value.x; x = value.y; z = value.z; } }
        public float4 yxzx { get => new float4(y, x, z, x); }
        public float4 yxzy { get => new float4(y, x, z, y); }
        public float4 yxzz { get => new float4(y, x, z, z); }
        public float2 yy { get => new float2(y, y); }
        public float3 yyx { get => new float3(y, y, x); }
        public float4 yyxx { get => new float4(y, y, x, x); }
        public float4 yyxy { get => new float4(y, y, x, y); }
        public float4 yyxz { get => new float4(y, y, x, z); }
        public float3 yyy { get => new float3(y, y, y); }
        public float4 yyyx { get => new float4(y, y, y, x); }
        public float4 yyyy { get => new float4(y, y, y, y); }
        public float4 yyyz { get => new float4(y, y, y, z); }
        public float3 yyz { get => new float3(y, y, z); }
        public float4 yyzx { get => new float4(y, y, z, x); }
        public float4 yyzy { get => new float4(y, y, z, y); }
        public float4 yyzz { get => new float4(y, y, z, z); }
        public float2 yz { get => new float2(y, z); set { y = value.x; z = value.y; } }
        public float3 yzx { get => new float3(y, z, x); set { y = value.x; z = value.y; x = value.z; } }
        public float4 yzxx { get => new float4(y, z, x, x); }
        public float4 yzxy { get => new float4(y, z, x, y); }
        public float4 yzxz { get => new float4(y, z, x, z); }
        public float3 yzy { get => new float3(y, z, y); }
        public float4 yzyx { get => new float4(y, z, y, x); }
        public float4 yzyy { get => new float4(y, z, y, y); }
        public float4 yzyz { get => new float4(y, z, y, z); }
        public float3 yzz { get => new float3(y, z, z); }
        public float4 yzzx { get => new float4(y, z, z, x); }
        public float4 yzzy { get => new float4(y, z, z, y); }
        public float4 yzzz { get => new float4(y, z, z, z); }
        public float2 zx { get => new float2(z, x); set { z = value.x; x = value.y; } }
        public float3 zxx { get => new float3(z, x, x); }
        public float4 zxxx { get => new float4(z, x, x, x); }
        public float4 zxxy { get => new float4(z, x, x, y); }
        public float4 zxxz { get => new float4(z, x, x, z); }
        public float3 zxy { get => new float3(z, x, y); set { z = value.x; x = value.y; y = value.z; } }
        public float4 zxyx { get => new float4(z, x, y, x); }
        public float4 zxyy { get => new float4(z, x, y, y); }
        public float4 zxyz { get => new float4(z, x, y, z); }
        public float3 zxz { get => new float3(z, x, z); }
        public float4 zxzx { get => new float4(z, x, z, x); }
        public float4 zxzy { get => new float4(z, x, z, y); }
        public float4 zxzz { get => new float4(z, x, z, z); }
        public float2 zy { get => new float2(z, y); set { z = value.x; y = value.y; } }
        public float3 zyx { get => new float3(z, y, x); set { z = value.x; y = value.y; x = value.z; } }
        public float4 zyxx { get => new float4(z, y, x, x); }
        public float4 zyxy { get => new float4(z, y, x, y); }
        public float4 zyxz { get => new float4(z, y, x, z); }
        public float3 zyy { get => new float3(z, y, y); }
        public float4 zyyx { get => new float4(z, y, y, x); }
        public float4 zyyy { get => new float4(z, y, y, y); }
        public float4 zyyz { get => new float4(z, y, y, z); }
        public float3 zyz { get => new float3(z, y, z); }
        public float4 zyzx { get => new float4(z, y, z, x); }
        public float4 zyzy { get => new float4(z, y, z, y); }
        public float4 zyzz { get => new float4(z, y, z, z); }
        public float2 zz { get => new float2(z, z); }
        public float3 zzx { get => new float3(z, z, x); }
        public float4 zzxx { get => new float4(z, z, x, x); }
        public float4 zzxy { get => new float4(z, z, x, y); }
        public float4 zzxz { get => new float4(z, z, x, z); }
        public float3 zzy { get => new float3(z, z, y); }
        public float4 zzyx { get => new float4(z, z, y, x); }
        public float4 zzyy { get => new float4(z, z, y, y); }
        public float4 zzyz { get => new float4(z, z, y, z); }
        public float3 zzz { get => new float3(z, z, z); }
        public float4 zzzx { get => new float4(z, z, z, x); }
        public float4 zzzy { get => new float4(z, z, z, y); }
        public float4 zzzz { get => new float4(z, z, z, z); }
        public float this[int index] { get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException(); } } set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } } }
        public bool Equals(float3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}, {y}, {z})";
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
    }
}
