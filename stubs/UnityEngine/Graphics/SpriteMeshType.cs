// Stand-in for UnityEngine.SpriteMeshType.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
}
