/*
 * ECS component and buffer-element structs that describe volumetric light beams. They cover the
 * static mesh and shader variant, photometry, noise, occlusion, per-beam runtime state, and a
 * packed instance payload for rendering. Builder-group types hold a spawn configuration, one spawn
 * item per beam, a template of beam settings, and an owner link from each beam back to its config
 * entity. Two enums list benchmark modes and the reasons for an indirect-rendering fallback.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// The values are implicit ints counting up from Baseline = 0. Inserting or reordering entries
    /// changes the number behind every later name.
    /// </summary>
    public enum VolumeLightBeamBenchmarkMode
    {
        Baseline,
        NoBeamRender,
        QuestMobileShader,
        ReducedVisibleBudget,
        FreezeEffectUpdate,
        DisableExpensiveBeamFeatures,
        MobileShaderPlusReducedVisible,
        MobileShaderPlusDisableExpensiveFeatures,
        FreezeUpdatePlusMobileShader,
        DisableVlbeUpload,
        DisableLegacyFallback,
        DisableTransformUpdates,
        DisableColorIntensityUpdates,
        DisableShapeUpdates
    }

    /// <summary>
    /// Three distance bands, each with its own frame interval. BeamAuthoringData.Default supplies
    /// intervals 1, 2 and 4 with distances 12, 30 and 80.
    /// </summary>
    public struct BeamLodPolicy : IComponentData
    {
        public int nearUpdateInterval;
        public int midUpdateInterval;
        public int farUpdateInterval;
        public float nearDistance;
        public float midDistance;
        public float farDistance;
    }

    /// <summary>
    /// Mesh and shader selection fields. They are the same set as the first nine fields of
    /// BuilderGroupLightTemplateData. BeamPureSpawnerConfig stores geomCap as a byte instead of a
    /// bool.
    /// </summary>
    public struct BeamStaticVariant : IComponentData
    {
        public BeamDimensions dimensions;
        public BeamMeshType meshType;
        public BeamShaderAccuracy shaderAccuracy;
        public BeamBlendingMode blendingMode;
        public BeamColorMode colorMode;
        public BeamNoiseMode noiseMode;
        public bool geomCap;
        public int geomSides;
        public int geomSegments;
    }

    /// <summary>
    /// Colors are stored as float4. The three bools choose whether intensity and color come from an
    /// attached light and whether advanced intensity is used.
    /// </summary>
    public struct BeamPhotometry : IComponentData
    {
        public float4 colorFlatLinear;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public float intensityInside;
        public float intensityOutside;
        public float intensityMultiplier;
        public bool intensityFromAttachedLight;
        public bool colorFromAttachedLight;
        public bool intensityAdvanced;
    }

    /// <summary>
    /// Each UseGlobal flag sits next to the local scale or velocity value it chooses between.
    /// </summary>
    public struct BeamNoiseData : IComponentData
    {
        public BeamNoiseMode noiseMode;
        public float noiseIntensity;
        public bool noiseScaleUseGlobal;
        public float noiseScaleLocal;
        public bool noiseVelocityUseGlobal;
        public float3 noiseVelocityLocal;
    }

    /// <summary>
    /// updateEveryNFrames is an int count of frames. BeamAuthoringData.Default sets the matching
    /// field to 1.
    /// </summary>
    public struct BeamOcclusionData : IComponentData
    {
        public bool enabled;
        public int layerMask;
        public bool considerTriggers;
        public BeamOcclusionPlaneAlignment planeAlignment;
        public float planeOffset;
        public float fadeDistanceToSurface;
        public int updateEveryNFrames;
    }

    /// <summary>
    /// Mixes cone values derived from the authored shape with scheduling fields: an update
    /// interval, the next frame to update on, a fade factor and a visibility flag.
    /// </summary>
    public struct BeamRuntimeState : IComponentData
    {
        public float coneRadiusEnd;
        public float coneAngleRad;
        public float maxGeometryDistance;
        public float coneApexOffsetZ;
        public float2 coneSlopeCosSin;
        public float attenuationLerpLinearQuad;
        public int updateInterval;
        public int nextUpdateFrame;
        public float fadeOutFactor;
        public bool isVisible;
    }

    /// <summary>
    /// hasPlane marks whether planeWs holds an occlusion plane.
    /// </summary>
    public struct BeamOcclusionRuntimeData : IComponentData
    {
        public bool hasPlane;
        public float4 planeWs;
    }

    /// <summary>
    /// Every field is 4-byte based. Each float3 is followed by one float, so each pair fills 16
    /// bytes. The four pairs and nine float4s add up to 13 × 16 = 208 bytes with no padding.
    /// </summary>
    public struct BeamRenderInstanceData : IComponentData
    {
        public float3 positionWs;
        public float maxDistance;
        public float3 forwardWs;
        public float coneAngleRad;
        public float3 rightWs;
        public float coneRadiusStart;
        public float3 upWs;
        public float coneRadiusEnd;
        public float4 colorFlatAndIntensity;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public float4 photometryAndFade;
        public float4 coneAndFalloff;
        public float4 attenuationAndNoise;
        public float4 cookieShadowAndFlags;
    }

    public struct BeamShapeRuntime : IComponentData
    {
        public Elrenex.Features.Client.StageLight.ShapeBeamType shapeType;
    }

    /// <summary>
    /// Elements of a dynamic buffer. A single float4 carries the payload for every command kind.
    /// </summary>
    public struct BeamPropertyCommand : IBufferElementData
    {
        public BeamPropertyCommandType type;
        public float4 value;
    }

    /// <summary>
    /// Per-beam animation parameters. Speeds, a phase and a base hue sit alongside min/max pairs
    /// for spot angle, falloff, intensity and Y scale. It also has two frame intervals, a stagger
    /// offset and a base position.
    /// </summary>
    public struct BeamPerfAnim : IComponentData
    {
        public float phase;
        public float rotSpeedDeg;
        public float shapeSpeed;
        public float colorSpeed;
        public float pulseSpeed;
        public float baseHue;
        public float spotMin;
        public float spotMax;
        public float falloffMin;
        public float falloffMax;
        public float intensityMin;
        public float intensityMax;
        public float scaleYMin;
        public float scaleYMax;
        public float minVisualYScale;
        public float maxPitchOffsetDeg;
        public int updateEveryNFrames;
        public int shapeUpdateEveryNFrames;
        public int staggerOffset;
        public float3 basePosition;
    }

    /// <summary>
    /// Sixteen float4 effect parameters, so the component is 16 × 16 = 256 bytes.
    /// </summary>
    public struct BeamStageLightGpuEffectData : IComponentData
    {
        public float4 colorAAndStartTime;
        public float4 colorBAndDuration;
        public float4 colorEffectParams;
        public float4 intensityEffectParams0;
        public float4 intensityEffectParams1;
        public float4 lightIntensityEffectParams0;
        public float4 lightIntensityEffectParams1;
        public float4 motionEffectParams0;
        public float4 motionEffectParams1;
        public float4 motionEffectParams2;
        public float4 patternEffectParams0;
        public float4 patternEffectParams1;
        public float4 patternEffectParams2;
        public float4 shapeEffectParams0;
        public float4 shapeEffectParams1;
        public float4 shapeEffectParams2;
    }

    /// <summary>
    /// Identifies a builder and tracks the layout and template by both a version and a hash. The
    /// dirty and sync flags are bytes, and the root world transform is stored alongside them.
    /// </summary>
    public struct BuilderGroupLightConfig : IComponentData
    {
        public int builderId;
        public int layoutVersion;
        public int templateVersion;
        public int layoutHash;
        public int templateHash;
        public int spawnCount;
        public byte layoutDirty;
        public byte templateDirty;
        public byte syncFromSourcePrefab;
        public float3 rootPositionWs;
        public quaternion rootRotationWs;
        public float3 rootScaleWs;
    }

    /// <summary>
    /// One element per beam to spawn. It has ids, a position within its group, group type and
    /// mirror axis, a stable key, and a transform local to the builder root.
    /// </summary>
    public struct BuilderGroupLightSpawnItem : IBufferElementData
    {
        public int beamId;
        public int groupId;
        public int groupInstanceId;
        public int beamIndexInGroup;
        public Elrenex.Features.Client.StageLight.CategoriesGroupLight groupType;
        public Elrenex.Features.Client.StageLight.MirrorAxis mirrorAxis;
        public int stableKey;
        public float3 localPosition;
        public quaternion localRotation;
        public float3 localScale;
    }

    /// <summary>
    /// Ties a spawned beam back to its builder through builderId, stableKey and the Entity of its
    /// config.
    /// </summary>
    public struct BuilderGroupLightBeamOwner : IComponentData
    {
        public int builderId;
        public int stableKey;
        public Entity configEntity;
    }

    public struct BuilderGroupLightBeamLocalTransform : IComponentData
    {
        public float3 localPosition;
        public quaternion localRotation;
        public float3 localScale;
    }

    /// <summary>
    /// A flattened copy of the BeamAuthoringData fields using Unity.Mathematics types. flatColor
    /// and gradient4 become five float4 colors, and the Vector2, Vector3 and Vector4 fields become
    /// float2, float3 and float4.
    /// </summary>
    public struct BuilderGroupLightTemplateData : IComponentData
    {
        public BeamDimensions dimensions;
        public BeamMeshType meshType;
        public BeamShaderAccuracy shaderAccuracy;
        public BeamBlendingMode blendingMode;
        public BeamColorMode colorMode;
        public BeamNoiseMode noiseMode;
        public bool geomCap;
        public int geomSides;
        public int geomSegments;
        public float4 colorFlatLinear;
        public float4 gradientColor0;
        public float4 gradientColor1;
        public float4 gradientColor2;
        public float4 gradientColor3;
        public float intensityInside;
        public float intensityOutside;
        public float intensityMultiplier;
        public bool intensityFromAttachedLight;
        public bool colorFromAttachedLight;
        public bool intensityAdvanced;
        public bool spotAngleFromAttachedLight;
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
        public bool noiseScaleUseGlobal;
        public float noiseScaleLocal;
        public bool noiseVelocityUseGlobal;
        public float3 noiseVelocityLocal;
        public bool enableCookie;
        public float cookieTiling;
        public float cookieStrength;
        public float shadowFactor;
        public bool enableFrustumCulling;
        public float fadeOutBegin;
        public float fadeOutEnd;
        public bool enableAdditionalClippingPlane;
        public float4 additionalClippingPlaneWs;
        public bool enableRaycastOcclusion;
        public int occlusionLayerMask;
        public bool occlusionConsiderTriggers;
        public BeamOcclusionPlaneAlignment occlusionPlaneAlignment;
        public float occlusionPlaneOffset;
        public float occlusionFadeDistanceToSurface;
        public int occlusionUpdateEveryNFrames;
        public int nearUpdateInterval;
        public int midUpdateInterval;
        public int farUpdateInterval;
        public float nearDistance;
        public float midDistance;
        public float farDistance;
    }

    /// <summary>
    /// Byte-backed with implicit values. None is 0 and Count is 14, equal to the number of reasons
    /// before it. New reasons must go before Count to keep that true.
    /// </summary>
    public enum BeamIndirectFallbackReason : byte
    {
        None,
        DisabledByConfig,
        ComputeUnsupported,
        MissingRuntimeResources,
        MissingGpuBuffers,
        InvalidPrototype,
        MissingCamera,
        BenchmarkNoBeamRender,
        AccumulationMode,
        NoPrototypeEntities,
        MissingPrototypeRenderReference,
        MissingPrototypeMesh,
        MissingPrototypeMaterial,
        MixedPrototypeRenderKey,
        Count
    }
}
