// Stand-in for Ready Player Me's AvatarMeshHelper: moves the meshes and materials of one avatar's renderers onto another's.
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public static class AvatarMeshHelper
    {
        public static void TransferMesh(GameObject source, GameObject target)
        {
            var targetRenderers = target.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (var sourceRenderer in source.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                var match = System.Array.Find(targetRenderers, r => r.name == sourceRenderer.name);
                if (match == null)
                {
                    var child = new GameObject(sourceRenderer.name);
                    child.transform.SetParent(target.transform, false);
                    match = child.AddComponent<SkinnedMeshRenderer>();
                }
                match.sharedMesh = sourceRenderer.sharedMesh;
                match.sharedMaterials = sourceRenderer.sharedMaterials;
            }
        }
    }
}
