/*
 * Buffer element describing one light group in the catalog. It holds the builder, layer and group
 * indices, the layer and group ids and the group's centre. It also stores first-index and count
 * pairs that locate the group's lights and beams in their own lists.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightGroupElement : IBufferElementData
    {
        public int builderId;
        public int layerCatalogIndex;
        public int layerIndex;
        public int groupIndex;
        public int layerType;
        public int groupStableKey;
        public int firstLightIndex;
        public int lightCount;
        public int firstBeamIndex;
        public int beamCount;
        public FixedString64Bytes layerId;
        public FixedString64Bytes groupId;
        public float3 centerPosition;
    }
}
