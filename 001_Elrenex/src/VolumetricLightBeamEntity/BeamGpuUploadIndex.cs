using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Slot of the beam in the GPU instance buffer. A cleanup component, so a destroyed beam keeps it until its slot is freed.
    /// </summary>
    public struct BeamGpuUploadIndex : ICleanupComponentData
    {
        public int value;
    }
}
