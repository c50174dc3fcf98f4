using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// A copy of the BeamBenchmarkRuntime and BeamRuntimeDiagnosticsToggles switches, to save and restore them.
    /// </summary>
    public struct BeamBenchmarkToggleState
    {
        public bool noBeamRender;
        public bool questMobileShader;
        public bool reducedVisibleBudget;
        public bool freezeEffectUpdate;
        public bool disableExpensiveBeamFeatures;
        public bool disableVlbeUpload;
        public bool disableLegacyFallback;
        public bool disableTransformUpdates;
        public bool disableColorIntensityUpdates;
        public bool disableShapeUpdates;
        public int reducedVisibleBudgetMax;
        public int freezeEffectUpdateEveryNFrames;
    }
}
