// Stand-in for UnityEngine.MaterialGlobalIlluminationFlags.
namespace UnityEngine
{
    [System.Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }
}
