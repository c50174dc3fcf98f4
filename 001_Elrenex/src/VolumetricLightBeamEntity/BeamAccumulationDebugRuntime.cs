/*
 * Static, process-wide settings and last-frame counters for the accumulation renderer. They are
 * shared by every system that reads them. The mode, temporal flag, resolution scale and both
 * strengths change only through the setter methods, which clamp them. All other values are freely
 * settable and keep whatever was last written.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Shared state of the experimental accumulation renderer: the requested mode, its tuning
    /// values and the last frame's statistics. LegacyOnly (the start value) keeps the per-beam mesh
    /// renderers; the other modes draw beams into an accumulation texture instead.
    /// </summary>
    public static class BeamAccumulationDebugRuntime
    {
        /// <summary>
        /// The default is LegacyOnly, so rendering stays on the mesh path until SetRenderMode is
        /// called.
        /// </summary>
        public static BeamExperimentalRenderMode renderMode { get; private set; } = BeamExperimentalRenderMode.LegacyOnly;
        /// <summary>
        /// Affects only the composite label below and any reader outside this class; it does not
        /// change renderMode.
        /// </summary>
        public static bool useUrpFeatureComposite { get; set; }

        public static bool useTemporal { get; private set; }
        public static float resolutionScale { get; private set; } = 0.5f;
        public static float accumulationBeamStrength { get; private set; } = 1.2f;
        public static float compositeStrength { get; private set; } = 1.1f;
        public static float blurStep { get; set; } = 1f;
        public static float temporalBlend { get; set; } = 0.85f;
        public static float motionFactor { get; set; }
        public static float fallbackRayDistance { get; set; } = 10f;

        /// <summary>
        /// The preview and statistics below are overwritten by whoever reports them. Nothing here
        /// resets them between frames.
        /// </summary>
        public static RenderTexture previewTexture { get; set; }
        public static int previewWidth { get; set; }
        public static int previewHeight { get; set; }
        public static int beamCount { get; set; }
        public static int visibleUploadedBeamCount { get; set; }
        public static int projectionValidBeams { get; set; }
        public static int projectionInvalidBeams { get; set; }
        public static int projectionSafeBeams { get; set; }
        public static int projectionRejectedByUv { get; set; }
        public static int projectionRejectedByRadius { get; set; }
        public static float projectionRadiusUvMin { get; set; }
        public static float projectionRadiusUvMax { get; set; }
        public static float cameraFovDeg { get; set; }
        public static float cameraNear { get; set; }
        public static float cameraFar { get; set; }

        public static void SetRenderMode(BeamExperimentalRenderMode mode) => renderMode = mode;
        public static void SetUseTemporal(bool value) => useTemporal = value;
        /// <summary>
        /// Clamped to 0.1 through 1. For example, 2 becomes 1 and 0.05 becomes 0.1.
        /// </summary>
        public static void SetResolutionScale(float value) => resolutionScale = Mathf.Clamp(value, 0.1f, 1f);
        /// <summary>
        /// Negative values become 0 and there is no upper limit. The composite strength follows the
        /// same rule.
        /// </summary>
        public static void SetAccumulationBeamStrength(float value) => accumulationBeamStrength = Mathf.Max(0f, value);
        public static void SetCompositeStrength(float value) => compositeStrength = Mathf.Max(0f, value);

        /// <summary>The per-beam mesh renderers draw in every mode but AccumulationOnly.</summary>
        public static bool UsesLegacyMeshRendering() => renderMode != BeamExperimentalRenderMode.AccumulationOnly;

        /// <summary>
        /// LegacyOnly always reports Legacy whatever the URP flag says. The other two modes report
        /// UrpFeature when useUrpFeatureComposite is set, and None otherwise.
        /// </summary>
        public static string GetEffectiveCompositePathLabel()
        {
            if (renderMode == BeamExperimentalRenderMode.LegacyOnly)
                return "Legacy";
            return useUrpFeatureComposite ? "UrpFeature" : "None";
        }
    }
}
