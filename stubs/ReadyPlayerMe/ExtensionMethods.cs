// Stand-in for Ready Player Me's ExtensionMethods: find an avatar's mesh renderer by its mesh type.
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public static class ExtensionMethods
    {
        public static SkinnedMeshRenderer GetMeshRenderer(this GameObject gameObject, MeshType meshType)
        {
            var name = "Renderer_" + meshType.ToString().Replace("Mesh", "");
            foreach (var renderer in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (renderer.name == name) return renderer;
            return null;
        }
    }
}
