using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Where a beam sits in the stage catalog: its layer, group and light indices and ids, and its order within them.
    /// </summary>
    public struct StageLightBeamBinding : IComponentData
    {
        public int builderId;
        public int layerCatalogIndex;
        public int groupCatalogIndex;
        public int lightCatalogIndex;
        public int beamEntityId;
        public int beamIndexInLight;
        public int beamIndexInGroup;
        public int groupLightIndex;
        public int groupWorldXOrderIndex;
        public int groupLightCount;
        public int lightBeamCount;
        public FixedString64Bytes layerId;
        public int layerIdHash;
        public int layerType;
        public FixedString64Bytes groupId;
        public int groupIdHash;
        public FixedString64Bytes lightId;
        public int lightIdHash;
        public int lightStableKey;
        public int beamStableKey;
        public StageLightLightType typeLight;
        public StageLightBeamShape shape;
    }
}
