/*
 * Decides whether the stage-light resolver can skip a run. It never skips when GPU effects are off
 * and there is CPU time-varying work. Otherwise it compares the active set's stable hash, the
 * context hash and two flags with copies the caller keeps, refreshing those copies whenever any of
 * them differ.
 */
namespace StagelightEntitySystemRefactor
{
    internal static class StageLightResolverRunGate
    {
        // Skips the resolver when the active cue set and resolve context are unchanged since the last run.
        public static bool ShouldSkipStableResolve(
            in StageLightActiveCueSet activeSet,
            int resolveContextHash,
            bool hasCpuTimeVaryingWork,
            ref int lastActiveCueStableHash,
            ref int lastResolveContextHash,
            ref byte lastHasEnabledPlayback,
            ref byte lastShouldResetWhenDisabled)
        {
            // In this branch the stored values are left as they are, and the resolver must run
            // every time.
            if (!VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.ShouldUseGpuStageLightEffects() &&
                hasCpuTimeVaryingWork)
            {
                return false;
            }

            int activeCueStableHash = activeSet.activeCueStableHash;
            byte hasEnabledPlayback = activeSet.hasEnabledPlayback;
            byte shouldResetWhenDisabled = activeSet.shouldResetWhenDisabled;
            // All four values must match to skip, so any single change forces one run.
            if (lastActiveCueStableHash == activeCueStableHash &&
                lastResolveContextHash == resolveContextHash &&
                lastHasEnabledPlayback == hasEnabledPlayback &&
                lastShouldResetWhenDisabled == shouldResetWhenDisabled)
            {
                return true;
            }

            // Stores the new values so the next call with identical inputs returns true.
            lastActiveCueStableHash = activeCueStableHash;
            lastResolveContextHash = resolveContextHash;
            lastHasEnabledPlayback = hasEnabledPlayback;
            lastShouldResetWhenDisabled = shouldResetWhenDisabled;
            return false;
        }
    }
}
