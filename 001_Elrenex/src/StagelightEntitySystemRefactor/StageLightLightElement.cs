/*
 * Buffer element describing one light. It stores its position in the layer, group and world-X
 * orderings and its ids at each level. It also records its single- or multi-beam type and shape,
 * where its beams start, and its base transform.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightLightElement : IBufferElementData
    {
        public int builderId;
        public int layerCatalogIndex;
        public int groupCatalogIndex;
        public int layerIndex;
        public int groupIndex;
        public int lightIndex;
        public int lightIndexInGroup;
        public int worldXOrderIndex;
        public int beamCount;
        public int stableKey;
        public int firstBeamIndex;
        public FixedString64Bytes layerId;
        public FixedString64Bytes groupId;
        public FixedString64Bytes lightId;
        public StageLightLightType typeLight;
        public StageLightBeamShape shape;
        /// <summary>
        /// Base pose stored as a position, a quaternion rotation and a per-axis scale.
        /// </summary>
        public float3 basePosition;
        public quaternion baseRotation;
        public float3 baseScale;
    }
}
