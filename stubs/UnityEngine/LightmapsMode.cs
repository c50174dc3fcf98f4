// Stand-in for UnityEngine.LightmapsMode.
namespace UnityEngine
{
    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }
}
