/*
 * Component recording which shape profile configuration is loaded: a version, a source hash, an
 * environment id, and whether it came from an asset.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    public struct StageLightShapeProfileConfigState : IComponentData
    {
        public int version;
        public int sourceHash;
        public FixedString64Bytes environmentId;
        public byte loadedFromAsset;
    }
}
