using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// A beam as the layout built it, before any cue: the values the resolvers start from each frame.
    /// </summary>
    public struct StageLightBaseBeamState : IComponentData
    {
        public float3 position;
        public quaternion rotation;
        public float3 scale;
        public float4 colorFlatLinear;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public float intensityInside;
        public float intensityOutside;
        public float intensityMultiplier;
        public BeamCone cone;
        public BeamAttenuationData attenuation;
    }
}
