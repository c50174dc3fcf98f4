/*
 * Combines a beam's runtime visibility with its optional effect visibility. A beam counts as
 * visible only when isVisible is true and, if an effect state is passed, its effectVisible value
 * is nonzero.
 */
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    public static class BeamVisibilityUtility
    {
        public static bool IsEffectVisible(in BeamEffectVisibilityState effectVisibility)
        {
            return effectVisibility.effectVisible != 0;
        }

        public static bool ResolveFinalVisibility(in BeamRuntimeState runtime)
        {
            return runtime.isVisible;
        }

        public static bool ResolveFinalVisibility(in BeamRuntimeState runtime, in BeamEffectVisibilityState effectVisibility)
        {
            return runtime.isVisible && IsEffectVisible(effectVisibility);
        }
    }
}
