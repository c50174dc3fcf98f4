// Stand-in for Ready Player Me's MeshType: the named meshes of an avatar.
namespace ReadyPlayerMe.Core
{
    public enum MeshType { BeardMesh, EyeMesh, HeadMesh, TeethMesh }
}
