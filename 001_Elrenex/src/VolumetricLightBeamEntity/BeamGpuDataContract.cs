/*
 * Defines the per-beam record laid out for GPU buffers and a check that its marshalled size meets
 * fixed stride limits. BeamInstanceDataGpu packs transforms, colors, cone, noise, clipping,
 * occlusion, stage-light effect and animation parameters into two float4x4 and many float4 fields,
 * and exposes its size as StrideInBytes. BeamGpuDataContract.ValidateLayout tests that stride and
 * also holds the size of one indirect-argument entry.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// No StructLayout attribute is given, but C# structs default to sequential layout, so fields
    /// sit in declaration order: 2 float4x4 at 64 bytes plus 41 float4 at 16 bytes give 784 bytes.
    /// Adding, removing or reordering fields changes both the stride and every field offset.
    /// </summary>
    public struct BeamInstanceDataGpu
    {
        public float4x4 localToWorld;
        public float4x4 baseLocalToWorld;

        public float4 colorAndIntensity;
        public float4 resolvedColorAndIntensity;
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

        public float4 stageLightShapeEffectParams0;
        public float4 stageLightShapeEffectParams1;
        public float4 stageLightShapeEffectParams2;

        public float4 gpuAnim0;
        public float4 gpuAnim1;
        public float4 gpuAnim2;
        public float4 gpuAnim3;
        public float4 gpuAnimBasePos;

        public float4 boundsSphere;
        public float4 renderMeta;

        /// <summary>
        /// Computed once, at type initialization, from the marshalled size.
        /// </summary>
        public static readonly int StrideInBytes = Marshal.SizeOf<BeamInstanceDataGpu>();
    }

    public static class BeamGpuDataContract
    {
        private const int MinStrideBytes = 128;
        private const int MaxStrideBytes = 1024;
        /// <summary>
        /// One indirect-argument entry is five 32-bit values, which makes a 20-byte stride.
        /// </summary>
        public const int IndirectArgsUintCount = 5;
        public const int IndirectArgsStrideBytes = IndirectArgsUintCount * 4;

        /// <summary>
        /// Returns true only when the stride is a multiple of 16 and lies in [128, 1024]. For
        /// example, 784 passes, 780 fails alignment and 1040 fails the upper bound. The message
        /// carries the measured stride either way.
        /// </summary>
        public static bool ValidateLayout(out string message)
        {
            int stride = BeamInstanceDataGpu.StrideInBytes;
            bool alignedTo16 = (stride % 16) == 0;
            bool inBounds = stride >= MinStrideBytes && stride <= MaxStrideBytes;

            if (alignedTo16 && inBounds)
            {
                message = $"BeamInstanceDataGpu stride OK: {stride} bytes";
                return true;
            }

            message = $"BeamInstanceDataGpu stride invalid: {stride} bytes (expected 16-byte aligned and in [{MinStrideBytes}..{MaxStrideBytes}])";
            return false;
        }
    }
}
