using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Where a spawned beam came from in the layout: the spawn item ids, indices and hashes, and which beam of its light it is.
    /// </summary>
    public struct BuilderGroupLightBinding : IComponentData
    {
        public int builderId;
        public int beamEntityId;
        public int beamInstanceIndex;
        public int beamIndexInGroup;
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
        public int layerHash;
        public int componentHash;
        public int groupHash;
        public int groupIdHash;
        public int lightHash;
        public int beamCount;
        public StageLightLightType typeLight;
        public StageLightBeamShape shape;
        public int stableKey;
    }
}
