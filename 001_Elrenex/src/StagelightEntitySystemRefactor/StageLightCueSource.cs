using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Where the cues of an entity come from, and a hash of their content.
    /// </summary>
    public struct StageLightCueSource : IComponentData
    {
        public StageLightCueSourceKind kind;
        public FixedString64Bytes sourceId;
        public int sourceHash;
    }
}
