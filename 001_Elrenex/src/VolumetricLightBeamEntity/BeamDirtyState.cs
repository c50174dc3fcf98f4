using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Which parts of a beam changed since its last GPU upload.
    /// </summary>
    public struct BeamDirtyState : IComponentData
    {
        public BeamDirtyFlags flags;
    }
}
