using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// One light of a stage_light_layout: its layer/component/group/light ids and indices, beam count, shape, world pose and hashes. Not the VolumetricLightBeamEntity spawn item, which holds a local pose only.
    /// </summary>
    public struct BuilderGroupLightSpawnItem : IBufferElementData
    {
        public int sequenceIndex;
        public int layerIndex;
        public int componentIndex;
        public int groupIndex;
        public int lightIndex;
        public FixedString64Bytes layerId;
        public int layerType;
        public FixedString64Bytes componentId;
        public int componentType;
        public FixedString64Bytes groupId;
        public FixedString64Bytes lightId;
        public int beamCount;
        public StageLightLightType typeLight;
        public StageLightBeamShape shape;
        public float3 position;
        public quaternion rotation;
        public float3 scale;
        public int stableKey;
        public int layerHash;
        public int componentHash;
        public int groupHash;
        public int groupIdHash;
        public int lightHash;
        public int beamIndexInGroup;
    }
}
