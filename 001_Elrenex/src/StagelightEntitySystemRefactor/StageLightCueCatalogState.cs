/*
 * Component that summarises a cue catalog: how many cues it holds, a source hash, a source entity
 * count and two byte flags.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightCueCatalogState : IComponentData
    {
        public int cueCount;
        public int sourceHash;
        public int sourceEntityCount;
        public byte hasEnabledPlayback;
        public byte shouldResetWhenDisabled;
    }
}
