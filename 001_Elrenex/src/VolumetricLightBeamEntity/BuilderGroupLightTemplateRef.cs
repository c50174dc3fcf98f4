namespace VolumetricLightBeamEntity
{
    using Unity.Entities;
    using UnityEngine;
    using UnityEngine.Scripting;

    /// <summary>
    /// Managed render template reference for builder->beam generation.
    /// Preserved in IL2CPP so AOT support does not strip it.
    /// </summary>
    [System.Serializable]
    public sealed class BuilderGroupLightTemplateRef : IComponentData
    {
        public Mesh mesh;
        public Material material;
        public int subMeshIndex;
        public int layer;

        /// <summary>
        /// The empty public constructor is what lets the entity manager create this managed
        /// component at runtime, so keep it if the class gains other constructors.
        /// </summary>
        [Preserve]
        public BuilderGroupLightTemplateRef()
        {
        }
    }
}
