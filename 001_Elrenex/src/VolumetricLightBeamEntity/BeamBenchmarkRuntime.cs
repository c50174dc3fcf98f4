/*
 * Holds a process-wide set of benchmark toggles that other beam code reads to skip beam rendering,
 * turn off expensive features or throttle stage-light effect updates. ApplyToggleState turns
 * benchmark mode on and writes both these properties and the shared BeamRuntimeDiagnosticsToggles
 * flags. Reset turns it off and restores defaults. CurrentState reads both sources back into one
 * BeamBenchmarkToggleState. Each Should* query gives the non-benchmark answer while IsActive is
 * false, so the toggle values only matter after ApplyToggleState has run.
 */
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    public static class BeamBenchmarkRuntime
    {
        /// <summary>
        /// Stays false until ApplyToggleState runs, and every Should* check and
        /// DescribeActiveToggles gate on it.
        /// </summary>
        public static bool IsActive { get; private set; }
        public static bool NoBeamRender { get; private set; }
        public static bool QuestMobileShader { get; private set; }
        public static bool ReducedVisibleBudget { get; private set; }
        /// <summary>
        /// Holds 0 until Reset or ApplyToggleState assigns it, and ApplyToggleState never stores
        /// less than 1.
        /// </summary>
        public static int ReducedVisibleBudgetMax { get; private set; }
        public static bool FreezeEffectUpdate { get; private set; }
        /// <summary>
        /// Also 0 before Reset or ApplyToggleState runs, which is why
        /// ShouldRunStageLightApplyUpdate clamps it again before using it as a divisor.
        /// </summary>
        public static int FreezeEffectUpdateEveryNFrames { get; private set; }
        public static bool DisableExpensiveBeamFeatures { get; private set; }

        /// <summary>
        /// Built fresh on each read, so later toggle changes do not alter a value already taken.
        /// DisableVlbeRender is not read back because ApplyToggleState sets it from noBeamRender.
        /// </summary>
        public static BeamBenchmarkToggleState CurrentState => new BeamBenchmarkToggleState
        {
            noBeamRender = NoBeamRender,
            questMobileShader = QuestMobileShader,
            reducedVisibleBudget = ReducedVisibleBudget,
            reducedVisibleBudgetMax = ReducedVisibleBudgetMax,
            freezeEffectUpdate = FreezeEffectUpdate,
            freezeEffectUpdateEveryNFrames = FreezeEffectUpdateEveryNFrames,
            disableExpensiveBeamFeatures = DisableExpensiveBeamFeatures,
            disableVlbeUpload = BeamRuntimeDiagnosticsToggles.DisableVlbeUpload,
            disableLegacyFallback = BeamRuntimeDiagnosticsToggles.DisableLegacyFallback,
            disableTransformUpdates = BeamRuntimeDiagnosticsToggles.DisableTransformUpdates,
            disableColorIntensityUpdates = BeamRuntimeDiagnosticsToggles.DisableColorIntensityUpdates,
            disableShapeUpdates = BeamRuntimeDiagnosticsToggles.DisableShapeUpdates
        };

        public static void ApplyToggleState(in BeamBenchmarkToggleState state)
        {
            IsActive = true;
            NoBeamRender = state.noBeamRender;
            QuestMobileShader = state.questMobileShader;
            ReducedVisibleBudget = state.reducedVisibleBudget;
            // Clamping keeps a zero or negative input from reaching consumers: 0 or -5 becomes 1,
            // while 256 stays 256.
            ReducedVisibleBudgetMax = math.max(1, state.reducedVisibleBudgetMax);
            FreezeEffectUpdate = state.freezeEffectUpdate;
            FreezeEffectUpdateEveryNFrames = math.max(1, state.freezeEffectUpdateEveryNFrames);
            DisableExpensiveBeamFeatures = state.disableExpensiveBeamFeatures;

            // The render-disable diagnostic has no field of its own in the state. It mirrors
            // noBeamRender, so the render path and ShouldSkipBeamRender agree.
            BeamRuntimeDiagnosticsToggles.DisableVlbeRender = state.noBeamRender;
            BeamRuntimeDiagnosticsToggles.DisableVlbeUpload = state.disableVlbeUpload;
            BeamRuntimeDiagnosticsToggles.DisableLegacyFallback = state.disableLegacyFallback;
            BeamRuntimeDiagnosticsToggles.DisableTransformUpdates = state.disableTransformUpdates;
            BeamRuntimeDiagnosticsToggles.DisableColorIntensityUpdates = state.disableColorIntensityUpdates;
            BeamRuntimeDiagnosticsToggles.DisableShapeUpdates = state.disableShapeUpdates;
        }

        /// <summary>
        /// Leaves benchmark mode and also clears every shared diagnostic toggle, including flags
        /// that were set outside ApplyToggleState.
        /// </summary>
        public static void Reset()
        {
            IsActive = false;
            NoBeamRender = false;
            QuestMobileShader = false;
            ReducedVisibleBudget = false;
            // These defaults show in CurrentState after a reset, and ApplyToggleState replaces
            // them with the state's own values.
            ReducedVisibleBudgetMax = 256;
            FreezeEffectUpdate = false;
            FreezeEffectUpdateEveryNFrames = 30;
            DisableExpensiveBeamFeatures = false;

            BeamRuntimeDiagnosticsToggles.DisableVlbeRender = false;
            BeamRuntimeDiagnosticsToggles.DisableVlbeUpload = false;
            BeamRuntimeDiagnosticsToggles.DisableLegacyFallback = false;
            BeamRuntimeDiagnosticsToggles.DisableTransformUpdates = false;
            BeamRuntimeDiagnosticsToggles.DisableColorIntensityUpdates = false;
            BeamRuntimeDiagnosticsToggles.DisableShapeUpdates = false;
        }

        public static bool ShouldSkipBeamRender() => IsActive && NoBeamRender;

        public static bool ShouldDisableExpensiveFeatures() => IsActive && DisableExpensiveBeamFeatures;

        public static bool ShouldRunStageLightUpdate(int frame)
            => ShouldRunStageLightApplyUpdate(frame);

        /// <summary>
        /// Ignores both the frame and the toggles, so cue dispatch runs every frame even while
        /// effect updates are frozen.
        /// </summary>
        public static bool ShouldRunStageLightCueDispatchUpdate(int frame) => true;

        public static bool ShouldRunStageLightApplyUpdate(int frame)
        {
            // With benchmark mode off or freezing disabled, apply updates run every frame.
            if (!IsActive || !FreezeEffectUpdate)
            {
                return true;
            }
            var interval = math.max(1, FreezeEffectUpdateEveryNFrames);
            // Passes only on frames that are multiples of the interval. With 30, frames 0, 30 and
            // 60 pass, while frames 31 through 59 are skipped.
            return (frame % interval) == 0;
        }

        public static string DescribeActiveToggles()
        {
            if (!IsActive)
            {
                return "none";
            }
            // Reports on/off flags only, without the budget maximum or the freeze interval.
            // noRender also stands for the mirrored render-disable diagnostic.
            return $"noRender={BoolToShort(NoBeamRender)}, mobileShader={BoolToShort(QuestMobileShader)}, reducedVisible={BoolToShort(ReducedVisibleBudget)}, freezeUpdate={BoolToShort(FreezeEffectUpdate)}, expensiveOff={BoolToShort(DisableExpensiveBeamFeatures)}, uploadOff={BoolToShort(BeamRuntimeDiagnosticsToggles.DisableVlbeUpload)}, legacyFallbackOff={BoolToShort(BeamRuntimeDiagnosticsToggles.DisableLegacyFallback)}, transformOff={BoolToShort(BeamRuntimeDiagnosticsToggles.DisableTransformUpdates)}, colorIntensityOff={BoolToShort(BeamRuntimeDiagnosticsToggles.DisableColorIntensityUpdates)}, shapeOff={BoolToShort(BeamRuntimeDiagnosticsToggles.DisableShapeUpdates)}";
        }

        private static string BoolToShort(bool value) => value ? "on" : "off";
    }
}
