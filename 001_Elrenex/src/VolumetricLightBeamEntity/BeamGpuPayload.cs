/*
 * Component of per-beam GPU data that the legacy gatherer copies unchanged into each batch next to
 * the beam's matrix. Every field is a float4, so the struct is a flat run of 33 four-float slots,
 * 528 bytes in all.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Per-beam shader data, packed as float4 in the order the GPU instance data uses; the stageLight* fields mirror BeamStageLightGpuEffectData.
    /// </summary>
    public struct BeamGpuPayload : IComponentData
    {
        /// <summary>
        /// Field order is the layout the GPU reads. Reordering, adding or removing a field shifts
        /// every slot after it, so the shader side must change in step.
        /// </summary>
        public float4 colorAndIntensity;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public float4 coneData0;
        public float4 coneData1;
        public float4 attenuationAndNoise;
        public float4 noiseVelocityAndScale;
        public float4 modeAndFlags;
        public float4 misc;
        public float4 tiltAndCap;
        public float4 skewingForwardWs;
        public float4 clippingPlaneWs;
        public float4 occlusionPlaneWs;
        public float4 occlusionData;
        public float4 cookieShadow;
        /// <summary>
        /// From here on, the slots carry the stage-light effects. Each one packs its parameters
        /// four floats at a time, and some names show a colour sharing a slot with a timing value.
        /// </summary>
        public float4 stageLightColorAAndStartTime;
        public float4 stageLightColorBAndDuration;
        public float4 stageLightColorEffectParams;
        public float4 stageLightIntensityEffectParams0;
        public float4 stageLightIntensityEffectParams1;
        public float4 stageLightLightIntensityEffectParams0;
        public float4 stageLightLightIntensityEffectParams1;
        public float4 stageLightMotionEffectParams0;
        public float4 stageLightMotionEffectParams1;
        public float4 stageLightMotionEffectParams2;
        public float4 stageLightPatternEffectParams0;
        public float4 stageLightPatternEffectParams1;
        public float4 stageLightPatternEffectParams2;
        /// <summary>
        /// Shape effect parameters take the last three slots.
        /// </summary>
        public float4 stageLightShapeEffectParams0;
        public float4 stageLightShapeEffectParams1;
        public float4 stageLightShapeEffectParams2;
    }
}
