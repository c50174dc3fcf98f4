// Stand-in for Unity.Mathematics' math: the functions the code calls, with real arithmetic.
using System;

namespace Unity.Mathematics
{
    public static partial class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float FLT_MIN_NORMAL = 1.175494351e-38F;
        public const float TODEGREES = 57.29577951308232f;
        public const float TORADIANS = 0.017453292519943295f;
        /// <summary>
        /// In this stub a NaN y is returned as it stands, so max(2, NaN) gives NaN, and min below
        /// behaves the same way; Unity.Mathematics checks for a NaN y and returns x instead, giving
        /// 2.
        /// </summary>
        public static float max(float x, float y) => x > y ? x : (float.IsNaN(x) ? y : y);
        public static float3 max(float3 x, float3 y) => new float3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));
        public static float min(float x, float y) => x < y ? x : y;
        public static float3 min(float3 x, float3 y) => new float3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));
        public static int max(int x, int y) => x > y ? x : y;
        public static int min(int x, int y) => x < y ? x : y;
        public static double min(double x, double y) => x < y ? x : y;
        public static float abs(float x) => Math.Abs(x);
        public static float3 abs(float3 x) => new float3(abs(x.x), abs(x.y), abs(x.z));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float radians(float x) => x * TORADIANS;
        public static float degrees(float x) => x * TODEGREES;
        public static float frac(float x) => x - floor(x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);
        public static float3 saturate(float3 x) => clamp(x, 0f, 1f);
        public static float3 radians(float3 x) => x * TORADIANS;
        public static float3 frac(float3 x) => x - floor(x);
        public static float4 lerp(float4 x, float4 y, float s) => x + s * (y - x);
        public static float sin(float x) => (float)Math.Sin(x);
        public static float cos(float x) => (float)Math.Cos(x);
        public static float tan(float x) => (float)Math.Tan(x);
        public static float acos(float x) => (float)Math.Acos(x);
        public static float sqrt(float x) => (float)Math.Sqrt(x);
        public static float rsqrt(float x) => 1f / (float)Math.Sqrt(x);
        public static float floor(float x) => (float)Math.Floor(x);
        public static float3 floor(float3 x) => new float3(floor(x.x), floor(x.y), floor(x.z));
        public static float round(float x) => (float)Math.Round(x, MidpointRounding.ToEven);
        public static float atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static void sincos(float x, out float s, out float c) { s = sin(x); c = cos(x); }
        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float lengthsq(float2 x) => dot(x, x);
        public static bool all(bool2 x) => x.x && x.y;
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float3 x) => sqrt(dot(x, x));
        public static float distance(float3 x, float3 y) => length(y - x);
        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;
        public static float3 normalizesafe(float3 x, float3 defaultvalue = default) { float len = dot(x, x); return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue; }
        public static bool all(bool3 x) => x.x && x.y && x.z;
        public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
        public static float lengthsq(float4 x) => dot(x, x);
        public static float4 normalizesafe(float4 x, float4 defaultvalue = default) { float len = dot(x, x); return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue; }
        public static bool all(bool4 x) => x.x && x.y && x.z && x.w;
        public static bool isfinite(float x) => float.IsFinite(x);
        public static float3 cross(float3 x, float3 y) => new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        public static uint asuint(float x) => BitConverter.SingleToUInt32Bits(x);
        public static float asfloat(uint x) => BitConverter.UInt32BitsToSingle(x);
        public static quaternion mul(quaternion q1, quaternion q2)
        {
            float4 a = q1.value, b = q2.value;
            return new quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
        public static float3 mul(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
    }
}
