/*
 * Holds, as one ECS component, a summary of the cue set active at one moment, so systems can read
 * the cue count, a hash and byte flags without walking the cue buffer.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// The cues active at elapsedTimeSec, with flags (0 or 1) saying which resolver paths they need.
    /// </summary>
    public struct StageLightActiveCueSet : IComponentData
    {
        public int activeCueCount;
        public int activeCueStableHash;
        /// <summary>
        /// A double, like playbackStartTimeSec in StageLightCuePlayback.
        /// </summary>
        public double elapsedTimeSec;
        public byte hasEnabledPlayback;
        public byte shouldResetWhenDisabled;
        /// <summary>
        /// Byte flags are read as booleans: 0 means no, 1 means yes.
        /// </summary>
        public byte hasCircleRotateMotion;
        public byte hasCpuColorIntensityTimeEffect;
        public byte hasCpuTransformTimeEffect;
        public byte hasDirectLightHashCue;
        public byte hasFullBeamColorIntensityTimeEffect;
        public byte hasFullBeamResolveCue;
        public byte hasFullBeamTransformTimeEffect;
    }
}
