/*
 * Managed ECS component class holding a mesh, material, submesh index, validity flag and integer
 * version; Preserve keeps its parameterless constructor from being stripped.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;

namespace VolumetricLightBeamEntity
{
    public sealed class BeamRenderPrototypeState : IComponentData
    {
        public Mesh mesh;
        public Material material;
        public int subMeshIndex;
        public bool valid;
        public int version;

        [Preserve]
        public BeamRenderPrototypeState()
        {
        }
    }
}
