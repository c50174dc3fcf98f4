/*
 * Managed ECS component data that holds a mesh, a material, a submesh index and a layer together.
 */
using Unity.Entities;
using UnityEngine;

namespace StagelightEntitySystemRefactor
{
    [System.Serializable]
    public sealed class BuilderGroupLightTemplateRef : IComponentData
    {
        public Mesh mesh;
        public Material material;
        public int subMeshIndex;
        public int layer;
    }
}
