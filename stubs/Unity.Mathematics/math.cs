// Stand-in for Unity.Mathematics' math: the functions the code calls, with real arithmetic.
using System;

namespace Unity.Mathematics
{
    public static partial class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float EPSILON = 1.1920928955078125e-7f;
        public const float FLT_MIN_NORMAL = 1.175494351e-38F;
        public const float TODEGREES = 57.29577951308232f;
        public const float TORADIANS = 0.017453292519943295f;
        public static float max(float x, float y) => x > y ? x : (float.IsNaN(x) ? y : y);
        public static float2 max(float2 x, float2 y) => new float2(max(x.x, y.x), max(x.y, y.y));
        public static float3 max(float3 x, float3 y) => new float3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));
        public static float4 max(float4 x, float4 y) => new float4(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z), max(x.w, y.w));
        public static float min(float x, float y) => x < y ? x : y;
        public static float2 min(float2 x, float2 y) => new float2(min(x.x, y.x), min(x.y, y.y));
        public static float3 min(float3 x, float3 y) => new float3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));
        public static float4 min(float4 x, float4 y) => new float4(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z), min(x.w, y.w));
        public static int max(int x, int y) => x > y ? x : y;
        public static int2 max(int2 x, int2 y) => new int2(max(x.x, y.x), max(x.y, y.y));
        public static int min(int x, int y) => x < y ? x : y;
        public static int2 min(int2 x, int2 y) => new int2(min(x.x, y.x), min(x.y, y.y));
        public static double max(double x, double y) => x > y ? x : y;
        public static double min(double x, double y) => x < y ? x : y;
        public static uint max(uint x, uint y) => x > y ? x : y;
        public static uint min(uint x, uint y) => x < y ? x : y;
        public static long max(long x, long y) => x > y ? x : y;
        public static long min(long x, long y) => x < y ? x : y;
        public static float abs(float x) => Math.Abs(x);
        public static float2 abs(float2 x) => new float2(abs(x.x), abs(x.y));
        public static float3 abs(float3 x) => new float3(abs(x.x), abs(x.y), abs(x.z));
        public static float4 abs(float4 x) => new float4(abs(x.x), abs(x.y), abs(x.z), abs(x.w));
        public static int abs(int x) => Math.Abs(x);
        public static double abs(double x) => Math.Abs(x);
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float4 clamp(float4 x, float4 a, float4 b) => max(a, min(b, x));
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static int2 clamp(int2 x, int2 a, int2 b) => max(a, min(b, x));
        public static double clamp(double x, double a, double b) => max(a, min(b, x));
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static float remap(float a, float b, float c, float d, float x) => lerp(c, d, unlerp(a, b, x));
        public static float smoothstep(float a, float b, float x) { var t = saturate((x - a) / (b - a)); return t * t * (3f - (2f * t)); }
        public static float step(float y, float x) => select((float)0f, (float)1f, x >= y);
        public static float radians(float x) => x * TORADIANS;
        public static float degrees(float x) => x * TODEGREES;
        public static float frac(float x) => x - floor(x);
        public static float rcp(float x) => 1f / x;
        public static float sign(float x) => select(select((float)0f, (float)(-1f), x < 0f), (float)1f, x > 0f);
        public static float fmod(float x, float y) => x % y;
        public static float2 lerp(float2 x, float2 y, float s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float2 s) => x + s * (y - x);
        public static float2 saturate(float2 x) => clamp(x, 0f, 1f);
        public static float2 unlerp(float2 a, float2 b, float2 x) => (x - a) / (b - a);
        public static float2 remap(float2 a, float2 b, float2 c, float2 d, float2 x) => lerp(c, d, unlerp(a, b, x));
        public static float2 smoothstep(float2 a, float2 b, float2 x) { var t = saturate((x - a) / (b - a)); return t * t * (3f - (2f * t)); }
        public static float2 step(float2 y, float2 x) => select((float2)0f, (float2)1f, x >= y);
        public static float2 radians(float2 x) => x * TORADIANS;
        public static float2 degrees(float2 x) => x * TODEGREES;
        public static float2 frac(float2 x) => x - floor(x);
        public static float2 rcp(float2 x) => 1f / x;
        public static float2 sign(float2 x) => select(select((float2)0f, (float2)(-1f), x < 0f), (float2)1f, x > 0f);
        public static float2 fmod(float2 x, float2 y) => x % y;
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float3 s) => x + s * (y - x);
        public static float3 saturate(float3 x) => clamp(x, 0f, 1f);
        public static float3 unlerp(float3 a, float3 b, float3 x) => (x - a) / (b - a);
        public static float3 remap(float3 a, float3 b, float3 c, float3 d, float3 x) => lerp(c, d, unlerp(a, b, x));
        public static float3 smoothstep(float3 a, float3 b, float3 x) { var t = saturate((x - a) / (b - a)); return t * t * (3f - (2f * t)); }
        public static float3 step(float3 y, float3 x) => select((float3)0f, (float3)1f, x >= y);
        public static float3 radians(float3 x) => x * TORADIANS;
        public static float3 degrees(float3 x) => x * TODEGREES;
        public static float3 frac(float3 x) => x - floor(x);
        public static float3 rcp(float3 x) => 1f / x;
        public static float3 sign(float3 x) => select(select((float3)0f, (float3)(-1f), x < 0f), (float3)1f, x > 0f);
        public static float3 fmod(float3 x, float3 y) => x % y;
        public static float4 lerp(float4 x, float4 y, float s) => x + s * (y - x);
        public static float4 lerp(float4 x, float4 y, float4 s) => x + s * (y - x);
        public static float4 saturate(float4 x) => clamp(x, 0f, 1f);
        public static float4 unlerp(float4 a, float4 b, float4 x) => (x - a) / (b - a);
        public static float4 remap(float4 a, float4 b, float4 c, float4 d, float4 x) => lerp(c, d, unlerp(a, b, x));
        public static float4 smoothstep(float4 a, float4 b, float4 x) { var t = saturate((x - a) / (b - a)); return t * t * (3f - (2f * t)); }
        public static float4 step(float4 y, float4 x) => select((float4)0f, (float4)1f, x >= y);
        public static float4 radians(float4 x) => x * TORADIANS;
        public static float4 degrees(float4 x) => x * TODEGREES;
        public static float4 frac(float4 x) => x - floor(x);
        public static float4 rcp(float4 x) => 1f / x;
        public static float4 sign(float4 x) => select(select((float4)0f, (float4)(-1f), x < 0f), (float4)1f, x > 0f);
        public static float4 fmod(float4 x, float4 y) => x % y;
        public static float sin(float x) => (float)Math.Sin(x);
        public static float2 sin(float2 x) => new float2(sin(x.x), sin(x.y));
        public static float3 sin(float3 x) => new float3(sin(x.x), sin(x.y), sin(x.z));
        public static float4 sin(float4 x) => new float4(sin(x.x), sin(x.y), sin(x.z), sin(x.w));
        public static float cos(float x) => (float)Math.Cos(x);
        public static float2 cos(float2 x) => new float2(cos(x.x), cos(x.y));
        public static float3 cos(float3 x) => new float3(cos(x.x), cos(x.y), cos(x.z));
        public static float4 cos(float4 x) => new float4(cos(x.x), cos(x.y), cos(x.z), cos(x.w));
        public static float tan(float x) => (float)Math.Tan(x);
        public static float2 tan(float2 x) => new float2(tan(x.x), tan(x.y));
        public static float3 tan(float3 x) => new float3(tan(x.x), tan(x.y), tan(x.z));
        public static float4 tan(float4 x) => new float4(tan(x.x), tan(x.y), tan(x.z), tan(x.w));
        public static float asin(float x) => (float)Math.Asin(x);
        public static float2 asin(float2 x) => new float2(asin(x.x), asin(x.y));
        public static float3 asin(float3 x) => new float3(asin(x.x), asin(x.y), asin(x.z));
        public static float4 asin(float4 x) => new float4(asin(x.x), asin(x.y), asin(x.z), asin(x.w));
        public static float acos(float x) => (float)Math.Acos(x);
        public static float2 acos(float2 x) => new float2(acos(x.x), acos(x.y));
        public static float3 acos(float3 x) => new float3(acos(x.x), acos(x.y), acos(x.z));
        public static float4 acos(float4 x) => new float4(acos(x.x), acos(x.y), acos(x.z), acos(x.w));
        public static float atan(float x) => (float)Math.Atan(x);
        public static float2 atan(float2 x) => new float2(atan(x.x), atan(x.y));
        public static float3 atan(float3 x) => new float3(atan(x.x), atan(x.y), atan(x.z));
        public static float4 atan(float4 x) => new float4(atan(x.x), atan(x.y), atan(x.z), atan(x.w));
        public static float sqrt(float x) => (float)Math.Sqrt(x);
        public static float2 sqrt(float2 x) => new float2(sqrt(x.x), sqrt(x.y));
        public static float3 sqrt(float3 x) => new float3(sqrt(x.x), sqrt(x.y), sqrt(x.z));
        public static float4 sqrt(float4 x) => new float4(sqrt(x.x), sqrt(x.y), sqrt(x.z), sqrt(x.w));
        public static float rsqrt(float x) => 1f / (float)Math.Sqrt(x);
        public static float2 rsqrt(float2 x) => new float2(rsqrt(x.x), rsqrt(x.y));
        public static float3 rsqrt(float3 x) => new float3(rsqrt(x.x), rsqrt(x.y), rsqrt(x.z));
        public static float4 rsqrt(float4 x) => new float4(rsqrt(x.x), rsqrt(x.y), rsqrt(x.z), rsqrt(x.w));
        public static float floor(float x) => (float)Math.Floor(x);
        public static float2 floor(float2 x) => new float2(floor(x.x), floor(x.y));
        public static float3 floor(float3 x) => new float3(floor(x.x), floor(x.y), floor(x.z));
        public static float4 floor(float4 x) => new float4(floor(x.x), floor(x.y), floor(x.z), floor(x.w));
        public static float ceil(float x) => (float)Math.Ceiling(x);
        public static float2 ceil(float2 x) => new float2(ceil(x.x), ceil(x.y));
        public static float3 ceil(float3 x) => new float3(ceil(x.x), ceil(x.y), ceil(x.z));
        public static float4 ceil(float4 x) => new float4(ceil(x.x), ceil(x.y), ceil(x.z), ceil(x.w));
        public static float round(float x) => (float)Math.Round(x, MidpointRounding.ToEven);
        public static float2 round(float2 x) => new float2(round(x.x), round(x.y));
        public static float3 round(float3 x) => new float3(round(x.x), round(x.y), round(x.z));
        public static float4 round(float4 x) => new float4(round(x.x), round(x.y), round(x.z), round(x.w));
        public static float trunc(float x) => (float)Math.Truncate(x);
        public static float2 trunc(float2 x) => new float2(trunc(x.x), trunc(x.y));
        public static float3 trunc(float3 x) => new float3(trunc(x.x), trunc(x.y), trunc(x.z));
        public static float4 trunc(float4 x) => new float4(trunc(x.x), trunc(x.y), trunc(x.z), trunc(x.w));
        public static float exp(float x) => (float)Math.Exp(x);
        public static float2 exp(float2 x) => new float2(exp(x.x), exp(x.y));
        public static float3 exp(float3 x) => new float3(exp(x.x), exp(x.y), exp(x.z));
        public static float4 exp(float4 x) => new float4(exp(x.x), exp(x.y), exp(x.z), exp(x.w));
        public static float log(float x) => (float)Math.Log(x);
        public static float2 log(float2 x) => new float2(log(x.x), log(x.y));
        public static float3 log(float3 x) => new float3(log(x.x), log(x.y), log(x.z));
        public static float4 log(float4 x) => new float4(log(x.x), log(x.y), log(x.z), log(x.w));
        public static float exp2(float x) => (float)Math.Pow(2.0, x);
        public static float2 exp2(float2 x) => new float2(exp2(x.x), exp2(x.y));
        public static float3 exp2(float3 x) => new float3(exp2(x.x), exp2(x.y), exp2(x.z));
        public static float4 exp2(float4 x) => new float4(exp2(x.x), exp2(x.y), exp2(x.z), exp2(x.w));
        public static float log2(float x) => (float)Math.Log(x, 2.0);
        public static float2 log2(float2 x) => new float2(log2(x.x), log2(x.y));
        public static float3 log2(float3 x) => new float3(log2(x.x), log2(x.y), log2(x.z));
        public static float4 log2(float4 x) => new float4(log2(x.x), log2(x.y), log2(x.z), log2(x.w));
        public static double sqrt(double x) => Math.Sqrt(x);
        public static double floor(double x) => Math.Floor(x);
        public static double frac(double x) => x - Math.Floor(x);
        public static float atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float pow(float x, float y) => (float)Math.Pow(x, y);
        public static float3 pow(float3 x, float3 y) => new float3(pow(x.x, y.x), pow(x.y, y.y), pow(x.z, y.z));
        public static float4 pow(float4 x, float4 y) => new float4(pow(x.x, y.x), pow(x.y, y.y), pow(x.z, y.z), pow(x.w, y.w));
        public static void sincos(float x, out float s, out float c) { s = sin(x); c = cos(x); }
        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float lengthsq(float2 x) => dot(x, x);
        public static float length(float2 x) => sqrt(dot(x, x));
        public static float distance(float2 x, float2 y) => length(y - x);
        public static float distancesq(float2 x, float2 y) => lengthsq(y - x);
        public static float2 normalize(float2 x) => rsqrt(dot(x, x)) * x;
        public static float2 normalizesafe(float2 x, float2 defaultvalue = default) { float len = dot(x, x); return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue; }
        public static float cmax(float2 x) => max(x.x, x.y);
        public static float cmin(float2 x) => min(x.x, x.y);
        public static float csum(float2 x) => x.x + x.y;
        public static float2 select(float2 a, float2 b, bool2 c) => new float2(c.x ? b.x : a.x, c.y ? b.y : a.y);
        public static float2 select(float2 a, float2 b, bool c) => c ? b : a;
        public static bool all(bool2 x) => x.x && x.y;
        public static bool any(bool2 x) => x.x || x.y;
        public static bool2 isnan(float2 x) => new bool2(float.IsNaN(x.x), float.IsNaN(x.y));
        public static bool2 isfinite(float2 x) => new bool2(float.IsFinite(x.x), float.IsFinite(x.y));
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float3 x) => sqrt(dot(x, x));
        public static float distance(float3 x, float3 y) => length(y - x);
        public static float distancesq(float3 x, float3 y) => lengthsq(y - x);
        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;
        public static float3 normalizesafe(float3 x, float3 defaultvalue = default) { float len = dot(x, x); return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue; }
        public static float cmax(float3 x) => max(max(x.x, x.y), x.z);
        public static float cmin(float3 x) => min(min(x.x, x.y), x.z);
        public static float csum(float3 x) => x.x + x.y + x.z;
        public static float3 select(float3 a, float3 b, bool3 c) => new float3(c.x ? b.x : a.x, c.y ? b.y : a.y, c.z ? b.z : a.z);
        public static float3 select(float3 a, float3 b, bool c) => c ? b : a;
        public static bool all(bool3 x) => x.x && x.y && x.z;
        public static bool any(bool3 x) => x.x || x.y || x.z;
        public static bool3 isnan(float3 x) => new bool3(float.IsNaN(x.x), float.IsNaN(x.y), float.IsNaN(x.z));
        public static bool3 isfinite(float3 x) => new bool3(float.IsFinite(x.x), float.IsFinite(x.y), float.IsFinite(x.z));
        public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
        public static float lengthsq(float4 x) => dot(x, x);
        public static float length(float4 x) => sqrt(dot(x, x));
        public static float distance(float4 x, float4 y) => length(y - x);
        public static float distancesq(float4 x, float4 y) => lengthsq(y - x);
        public static float4 normalize(float4 x) => rsqrt(dot(x, x)) * x;
        public static float4 normalizesafe(float4 x, float4 defaultvalue = default) { float len = dot(x, x); return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue; }
        public static float cmax(float4 x) => max(max(max(x.x, x.y), x.z), x.w);
        public static float cmin(float4 x) => min(min(min(x.x, x.y), x.z), x.w);
        public static float csum(float4 x) => x.x + x.y + x.z + x.w;
        public static float4 select(float4 a, float4 b, bool4 c) => new float4(c.x ? b.x : a.x, c.y ? b.y : a.y, c.z ? b.z : a.z, c.w ? b.w : a.w);
        public static float4 select(float4 a, float4 b, bool c) => c ? b : a;
        public static bool all(bool4 x) => x.x && x.y && x.z && x.w;
        public static bool any(bool4 x) => x.x || x.y || x.z || x.w;
        public static bool4 isnan(float4 x) => new bool4(float.IsNaN(x.x), float.IsNaN(x.y), float.IsNaN(x.z), float.IsNaN(x.w));
        public static bool4 isfinite(float4 x) => new bool4(float.IsFinite(x.x), float.IsFinite(x.y), float.IsFinite(x.z), float.IsFinite(x.w));
        public static float select(float a, float b, bool c) => c ? b : a;
        public static int select(int a, int b, bool c) => c ? b : a;
        public static bool isnan(float x) => float.IsNaN(x);
        public static bool isfinite(float x) => float.IsFinite(x);
        public static bool isinf(float x) => float.IsInfinity(x);
        public static float3 cross(float3 x, float3 y) => new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        public static uint asuint(float x) => BitConverter.SingleToUInt32Bits(x);
        public static uint asuint(int x) => (uint)x;
        public static int asint(float x) => BitConverter.SingleToInt32Bits(x);
        public static float asfloat(uint x) => BitConverter.UInt32BitsToSingle(x);
        public static float asfloat(int x) => BitConverter.Int32BitsToSingle(x);
        public static uint hash(float3 v) => (uint)v.GetHashCode();
        public static int ceilpow2(int x) { x -= 1; x |= x >> 1; x |= x >> 2; x |= x >> 4; x |= x >> 8; x |= x >> 16; return x + 1; }
        public static float4 mul(float4x4 a, float4 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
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
        public static float3 transform(float4x4 a, float3 b) => (a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3).xyz;
        public static float3 rotate(float4x4 a, float3 b) => (a.c0 * b.x + a.c1 * b.y + a.c2 * b.z).xyz;
        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);
        public static float length(quaternion q) => length(q.value);
        public static float lengthsq(quaternion q) => lengthsq(q.value);
        public static quaternion conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);
        public static quaternion inverse(quaternion q) { float4 x = q.value; return new quaternion(new float4(-x.x, -x.y, -x.z, x.w) / dot(x, x)); }
        public static quaternion normalize(quaternion q) => new quaternion(normalize(q.value));
        public static quaternion normalizesafe(quaternion q) { float len = dot(q.value, q.value); return len > FLT_MIN_NORMAL ? new quaternion(q.value * rsqrt(len)) : quaternion.identity; }
        public static quaternion normalizesafe(quaternion q, quaternion defaultvalue) { float len = dot(q.value, q.value); return len > FLT_MIN_NORMAL ? new quaternion(q.value * rsqrt(len)) : defaultvalue; }
        public static quaternion nlerp(quaternion q1, quaternion q2, float t) { float4 b = q2.value; if (dot(q1.value, b) < 0f) b = -b; return normalize(new quaternion(lerp(q1.value, b, t))); }
        public static quaternion slerp(quaternion q1, quaternion q2, float t)
        {
            float d = dot(q1, q2);
            if (d < 0f) { d = -d; q2 = new quaternion(-q2.value); }
            if (d < 0.9995f)
            {
                float angle = acos(d);
                float w1 = sin(angle * (1f - t)) / sin(angle);
                float w2 = sin(angle * t) / sin(angle);
                return new quaternion(q1.value * w1 + q2.value * w2);
            }
            return nlerp(q1, q2, t);
        }
        public static float3 forward(quaternion q) => mul(q, new float3(0f, 0f, 1f));
        public static float3 up(quaternion q) => mul(q, new float3(0f, 1f, 0f));
        public static float3 right(quaternion q) => mul(q, new float3(1f, 0f, 0f));
        public static float4x4 inverse(float4x4 m) => float4x4.Inverse(m);
        public static float4x4 transpose(float4x4 m) => new float4x4(new float4(m.c0.x, m.c1.x, m.c2.x, m.c3.x), new float4(m.c0.y, m.c1.y, m.c2.y, m.c3.y), new float4(m.c0.z, m.c1.z, m.c2.z, m.c3.z), new float4(m.c0.w, m.c1.w, m.c2.w, m.c3.w));
    }
}
