// Stand-in for UnityEngine.LightmapBakeType.
namespace UnityEngine
{
    public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }
}
