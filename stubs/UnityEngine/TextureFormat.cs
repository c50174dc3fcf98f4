// Stand-in for UnityEngine.TextureFormat (the formats the project names).
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, RGBAHalf = 17 }
}
