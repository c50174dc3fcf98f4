using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// A stage-light builder: layout and template versions, hashes and dirty flags, and the layout options. Flags are 0 or 1.
    /// </summary>
    public struct BuilderGroupLightConfig : IComponentData
    {
        public int builderId;
        public int layoutVersion;
        public int templateVersion;
        public int layoutHash;
        public int templateHash;
        public int spawnCount;
        public byte layoutDirty;
        public byte templateDirty;
        public byte syncFromSourcePrefab;
        public byte bypassCpuVisibility;
        public byte activeAllLightsAfterBuilder;
        public byte debugLogConeRadius;
    }
}
