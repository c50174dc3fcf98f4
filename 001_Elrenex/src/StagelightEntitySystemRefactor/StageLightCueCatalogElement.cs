/*
 * Buffer element that pairs one cue with its playback start time, held in seconds as a double.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightCueCatalogElement : IBufferElementData
    {
        public StageLightCueElement cue;
        public double playbackStartTimeSec;
    }
}
