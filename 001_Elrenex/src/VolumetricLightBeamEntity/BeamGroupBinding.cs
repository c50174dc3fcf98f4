/*
 * Component tying one beam entity to its spawner, group and group instance. It records the beam's
 * position within the group, the group's category and a mirror axis.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    public struct BeamGroupBinding : IComponentData
    {
        public int beamId;
        public int spawnerId;
        public int groupId;
        public int groupInstanceId;
        public int beamIndexInGroup;
        public Elrenex.Features.Client.StageLight.CategoriesGroupLight groupType;
        public Elrenex.Features.Client.StageLight.MirrorAxis mirrorAxis;
    }
}
