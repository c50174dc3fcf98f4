// Stand-in for UnityEngine.LightmapSettings: the scene's baked lightmaps (none unless set).
namespace UnityEngine
{
    public sealed class LightmapSettings : Object
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.NonDirectional;
    }
}
