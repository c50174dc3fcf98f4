// Stand-in for UnityEngine.Rendering.IndexFormat (a mesh setting kept as a value).
namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
