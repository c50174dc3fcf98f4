/*
 * Per-catalog ECS component holding a version, a source hash, element counts from builders down to
 * beams, and a byte dirty flag.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightCatalog : IComponentData
    {
        public int version;
        public int sourceHash;
        public int builderCount;
        public int layerCount;
        public int groupCount;
        public int lightCount;
        public int beamCount;
        public byte dirty;
    }
}
