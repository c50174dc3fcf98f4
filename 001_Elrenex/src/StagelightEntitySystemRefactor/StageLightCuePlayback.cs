using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Playback switch of a cue source: enabled, whether lights reset when it stops, a version bumped on each change, and the world time the timeline started at.
    /// </summary>
    public struct StageLightCuePlayback : IComponentData
    {
        public byte enabled;
        public byte resetWhenDisabled;
        public ushort version;
        public double playbackStartTimeSec;
    }
}
