/*
 * A ScriptableObject asset that holds production tuning values. These cover frame rate and Android
 * VR frame pacing, batching and material switches, default LOD update intervals, occlusion,
 * Android VR GPU and fill-rate guards, indirect culling limits, the adaptive indirect budget, and
 * diagnostics. The class holds only serialized fields and has no logic of its own, so its effect
 * depends entirely on the code that reads these fields. Range and Min attributes bound only
 * editing in the Unity inspector. Values written from code or in the asset file are not clamped by
 * this class.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Adds a menu entry that creates this asset under the default name VLBE_ProductionProfile.
    /// </summary>
    [CreateAssetMenu(fileName = "VLBE_ProductionProfile", menuName = "Elrenex/VolumetricLightBeamEntity/Production Profile")]
    public sealed class VolumeLightBeamProductionProfile : ScriptableObject
    {
        [Header("Runtime")]
        public int targetFrameRate = 72;
        public int vSyncCount = 0;

        [Header("Android VR Frame Pacing")]
        public bool autoMatchAndroidVrDisplayRefresh = true;
        /// <summary>
        /// The fallback must be between 30 and 144 in the inspector, and it defaults to the same 72
        /// as targetFrameRate.
        /// </summary>
        [Range(30, 144)] public int androidVrFallbackTargetFrameRate = 72;

        [Header("Batch/Material")]
        public bool forceEnableInstancing = true;
        public bool disableMonoBehaviourPerfSpawner = true;
        public bool disableAuthoringLiveApply = true;
        public bool disablePureSpawnerLiveApply = true;
        public bool preferIndirectRendering = true;
        public bool runtimeSkipMeshSyncForIndirectCompatibility = false;

        public bool suppressLegacyRendererWhenIndirectSupported = true;
        public bool enableGpuStageLightEffects = true;
        public bool enableGpuStageLightEffectsOnAndroidVr = true;
        public BeamShaderQualityTier shaderQualityTier = BeamShaderQualityTier.MobileVr;

        [Header("Default LOD Intervals")]
        public int nearUpdateInterval = 1;
        public int midUpdateInterval = 2;
        public int farUpdateInterval = 4;
        public int occlusionUpdateEveryNFrames = 2;

        [Header("Occlusion")]
        public bool forceDisableRaycastOcclusion = false;

        [Header("Android VR GPU Guard")]
        public bool applyAndroidVrGpuGuard = true;
        public bool disableNoiseInAndroidVr = true;
        public bool disableDepthBlendInAndroidVr = true;
        public bool disableCookieAndShadowInAndroidVr = true;
        public bool disableRaycastOcclusionInAndroidVr = true;
        public bool overrideShaderQualityTierInAndroidVr = true;
        public BeamShaderQualityTier androidVrShaderQualityTier = BeamShaderQualityTier.MobileVrDense;
        public bool androidVrForceFrustumCulling = true;
        /// <summary>
        /// Both defaults sit at the bottom of their ranges, with 8 of 8–64 sides and 2 of 2–32
        /// segments.
        /// </summary>
        [Range(8, 64)] public int androidVrMaxGeomSides = 8;
        [Range(2, 32)] public int androidVrMaxGeomSegments = 2;
        public bool androidVrAllowCap = true;
        [Min(0f)] public float androidVrMaxFalloffEnd = 12f;
        [Range(0.35f, 1f)] public float androidVrGeometryRadiusScale = 0.9f;

        [Header("Android VR Fill-Rate Guard")]
        [Range(0f, 0.05f)] public float androidVrFragmentClipThreshold = 0f;

        [Header("Android VR Indirect Culling")]
        public bool overrideAndroidVrIndirectCulling = true;
        [Range(0.05f, 1f)] public float androidVrDistanceCullScale = 0.20f;
        /// <summary>
        /// The inspector bounds the minimum (10–500) and the maximum (20–1000) separately, so each
        /// is limited only by its own range.
        /// </summary>
        [Range(10f, 500f)] public float androidVrDistanceCullMin = 16f;
        [Range(20f, 1000f)] public float androidVrDistanceCullMax = 70f;
        [Range(0f, 8f)] public float androidVrMinProjectedRadiusPx = 3.2f;
        [Range(32, 5000)] public int androidVrMaxVisibleInstances = 2000;

        [Header("Android VR Adaptive Indirect")]
        public bool enableAndroidVrAdaptiveIndirectBudget = true;
        [Range(0.1f, 1f)] public float androidVrAdaptiveHighMotionVisibleBudgetScale = 0.70f;
        [Range(0.1f, 1f)] public float androidVrAdaptiveHighMotionDistanceScale = 0.80f;
        [Range(0.01f, 1f)] public float androidVrAdaptiveMotionLerp = 0.2f;
        [Range(0.01f, 2f)] public float androidVrAdaptivePosThreshold = 0.15f;
        [Range(0.1f, 15f)] public float androidVrAdaptiveRotThresholdDeg = 2.0f;
        /// <summary>
        /// The default minimum of 512 is below the default androidVrMaxVisibleInstances of 2000,
        /// and both use the same 32–5000 range.
        /// </summary>
        [Range(32, 5000)] public int androidVrAdaptiveMinVisibleInstances = 512;

        [Header("Diagnostics")]
        public int warnIfBeamCountOver = 1000;
        public bool logSummaryOnApply = true;
        public bool enablePerfInstrumentationInDevBuild = false;
        public bool logPerfSummaryInDevBuild = false;
        /// <summary>
        /// The interval is limited to 30–600 frames in the inspector and defaults to 180.
        /// </summary>
        [Range(30, 600)] public int perfSummaryEveryNFrames = 180;
    }
}
