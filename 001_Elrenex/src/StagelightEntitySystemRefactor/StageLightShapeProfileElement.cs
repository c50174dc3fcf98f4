using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Cone settings applied to every beam of one shape.
    /// </summary>
    public struct StageLightShapeProfileElement : IBufferElementData
    {
        public StageLightBeamShape shape;
        public byte enabled;
        public float spotAngleDeg;
        public float fallOffStart;
        public float fallOffEnd;
        public float coneRadiusStart;
        public float fresnelPow;
        public float3 localScale;
    }
}
