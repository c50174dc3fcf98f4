using System;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// What changed on a beam since its data was last uploaded. All sets every bit, so a new beam
    /// is uploaded in full.
    /// </summary>
    [Flags]
    public enum BeamDirtyFlags : uint
    {
        None = 0,
        Transform = 1 << 0,
        Intensity = 1 << 1,
        Color = 1 << 2,
        Cone = 1 << 3,
        Attenuation = 1 << 4,
        Noise = 1 << 5,
        MaterialVariant = 1 << 6,
        Visibility = 1 << 7,
        Sorting = 1 << 8,
        GpuPayload = 1 << 9,
        All = 0xFFFFFFFF
    }
}
