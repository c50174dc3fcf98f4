using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// An active cue and how far through its duration it is (0 to 1).
    /// </summary>
    public struct StageLightActiveCueElement : IBufferElementData
    {
        public StageLightCueElement cue;
        public float normalizedTime;
    }
}
