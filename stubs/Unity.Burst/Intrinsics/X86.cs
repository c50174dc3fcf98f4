// Stand-in for Unity.Burst.Intrinsics' X86: no hardware intrinsics are reported as supported.
namespace Unity.Burst.Intrinsics
{
    public static class X86
    {
        public static class Sse2 { public static bool IsSse2Supported => false; }
    }
}
