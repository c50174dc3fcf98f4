/*
 * Components for a spawner that creates beams directly. BeamPureSpawnerConfig holds the spawner
 * id, a version and a dirty byte. It also has the same look parameters as the builder template,
 * with bools stored as bytes, plus animation ranges. Each spawned beam carries a tag with its
 * spawner id and index, and an int applied-version component.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    public struct BeamPureSpawnerConfig : IComponentData
    {
        public int spawnerId;
        public int version;
        /// <summary>
        /// The dirty flag and every on/off option in this struct are bytes rather than bools.
        /// </summary>
        public byte dirty;
        public byte useGpuComputeAnimation;
        public BeamDimensions dimensions;
        public BeamMeshType meshType;
        public BeamShaderAccuracy shaderAccuracy;
        public BeamBlendingMode blendingMode;
        public BeamColorMode colorMode;
        public BeamNoiseMode noiseMode;
        public byte geomCap;
        public int geomSides;
        public int geomSegments;
        /// <summary>
        /// Colors arrive as float4, as in BuilderGroupLightTemplateData.
        /// </summary>
        public float4 flatColorLinear;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public byte intensityFromAttachedLight;
        public byte colorFromAttachedLight;
        public byte intensityAdvanced;
        public float intensityInside;
        public float intensityOutside;
        public float intensityMultiplier;
        public byte spotAngleFromAttachedLight;
        public float spotAngleDeg;
        public float coneRadiusStart;
        public float fallOffStart;
        public float fallOffEnd;
        public float cameraClippingDistance;
        public float2 tiltFactor;
        public float3 skewingForward;
        public BeamAttenuation attenuation;
        public float attenuationBlend;
        public float fresnelPow;
        public float glareFrontal;
        public float glareBehind;
        public float depthBlendDistance;
        public float noiseIntensity;
        public byte noiseScaleUseGlobal;
        public float noiseScaleLocal;
        public byte noiseVelocityUseGlobal;
        public float3 noiseVelocityLocal;
        public byte enableFrustumCulling;
        public float fadeOutBegin;
        public float fadeOutEnd;
        /// <summary>
        /// The animation limits use separate min/max floats for rotation speed and float2 pairs for
        /// spot angle, falloff end, intensity and Y scale.
        /// </summary>
        public float rotationSpeedMin;
        public float rotationSpeedMax;
        public float maxPitchOffset;
        public float2 spotAngleRange;
        public float2 falloffEndRange;
        public float2 intensityRange;
        public float2 scaleYRange;
        public float minVisualYScale;
    }
    
    /// <summary>
    /// A single int, the same type as the config's version field.
    /// </summary>
    public struct BeamPureSpawnedAppliedVersion : IComponentData
    {
        public int value;
    }
    
    public struct BeamPureSpawnedTag : IComponentData
    {
        /// <summary>
        /// Together with beamIndex, this gives each spawned beam a spawner and a position in that
        /// spawner's output.
        /// </summary>
        public int spawnerId;
        public int beamIndex;
    }
}
