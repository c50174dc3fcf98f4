/*
 * Buffer element describing one layer in the catalog. It holds the layer's builder and stable key,
 * its id and centre, and first-index and count pairs that locate its groups, lights and beams.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightLayerElement : IBufferElementData
    {
        public int builderId;
        public int layerIndex;
        public int layerType;
        public int layerStableKey;
        public int firstGroupIndex;
        public int groupCount;
        public int firstLightIndex;
        public int lightCount;
        public int firstBeamIndex;
        public int beamCount;
        public FixedString64Bytes layerId;
        public float3 centerPosition;
    }
}
