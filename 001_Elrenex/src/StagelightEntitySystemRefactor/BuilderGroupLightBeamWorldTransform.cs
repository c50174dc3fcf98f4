using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// The world pose the layout gave a beam.
    /// </summary>
    public struct BuilderGroupLightBeamWorldTransform : IComponentData
    {
        public float3 position;
        public quaternion rotation;
        public float3 scale;
    }
}
