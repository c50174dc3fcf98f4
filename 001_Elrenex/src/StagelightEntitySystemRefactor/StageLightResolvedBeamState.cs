using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// A beam after the active cues: pose, colour, intensity scale and shape, with the scope (owner) and target each came from.
    /// </summary>
    public struct StageLightResolvedBeamState : IComponentData
    {
        public float3 position;
        public quaternion rotation;
        public float3 scale;
        public float4 colorLinear;
        public float intensityScale;
        public StageLightEffectOwner colorOwner;
        public StageLightEffectOwner intensityOwner;
        public StageLightEffectOwner shapeOwner;
        public StageLightApplyTarget colorApplyTarget;
        public StageLightApplyTarget intensityApplyTarget;
        public StageLightApplyTarget shapeApplyTarget;
        public StageLightBeamShape shape;
    }
}
