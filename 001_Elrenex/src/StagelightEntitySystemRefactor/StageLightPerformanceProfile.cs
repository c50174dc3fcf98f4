/*
 * Component that groups a timeline's requested frame rate and VSync, its Android VR refresh and
 * foveation options, the indirect-rendering switches, and the beam quality tier. It also holds
 * culling limits and the tuning for an adaptive visible-beam budget.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Rendering and frame-pacing settings a timeline asks for; StageLightPerformanceProfileSystem applies them. Flags are 0 or 1.
    /// </summary>
    public struct StageLightPerformanceProfile : IComponentData
    {
        public byte enabled;
        public int targetFrameRate;
        public int vSyncCount;
        /// <summary>
        /// Used as a plain integer frame rate, like targetFrameRate.
        /// </summary>
        public int androidVrFallbackTargetFrameRate;
        /// <summary>
        /// The foveation level is a float, unlike the integer frame-rate fields.
        /// </summary>
        public float androidVrFoveatedRenderingLevel;
        public byte autoMatchAndroidVrRefreshRate;
        public byte applyAndroidVrFoveatedRendering;
        public byte preferIndirectRendering;
        public byte suppressLegacyRenderer;
        public byte skipRuntimeMeshSyncForIndirectCompatibility;
        public byte adaptiveBudget;
        public BeamShaderQualityTier qualityTier;
        /// <summary>
        /// Quality and culling values are floats with no clamping in this struct, so any range
        /// checks happen where they are applied.
        /// </summary>
        public float fragmentClipThreshold;
        public float geometryRadiusScale;
        public float distanceCullScale;
        public float distanceCullMin;
        public float distanceCullMax;
        public float minProjectedRadiusPx;
        /// <summary>
        /// Beam budgets are counts of beams; the adaptive minimum sits beside the hard maximum.
        /// </summary>
        public int maxVisibleBeams;
        public int adaptiveMinVisibleBeams;
        public float adaptiveHighMotionVisibleBudgetScale;
        public float adaptiveHighMotionDistanceScale;
        public float adaptiveMotionLerp;
        public float adaptivePosThreshold;
        /// <summary>
        /// The rotation threshold is in degrees; the position threshold carries no unit here.
        /// </summary>
        public float adaptiveRotThresholdDeg;
    }
}
