// Stand-in for UnityEngine.MeshFilter: holds the mesh a MeshRenderer draws.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
