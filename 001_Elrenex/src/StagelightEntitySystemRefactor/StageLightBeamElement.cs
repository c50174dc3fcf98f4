/*
 * One entry of an entity's beam buffer. It links a beam entity to its builder, to its layer, group
 * and light catalog indices, to its position within its light and group, and to stable keys. Ids
 * are fixed 64-byte strings, so the element stays unmanaged.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightBeamElement : IBufferElementData
    {
        public Entity beamEntity;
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
        public int lightStableKey;
        public int beamStableKey;
        public FixedString64Bytes layerId;
        public FixedString64Bytes groupId;
        public FixedString64Bytes lightId;
        public StageLightLightType typeLight;
        public StageLightBeamShape shape;
    }
}
