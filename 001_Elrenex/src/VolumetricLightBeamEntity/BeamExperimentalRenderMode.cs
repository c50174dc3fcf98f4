/*
 * Byte enum of the accumulation renderer modes; LegacyOnly is zero.
 */
namespace VolumetricLightBeamEntity
{
    public enum BeamExperimentalRenderMode : byte
    {
        LegacyOnly,
        PreviewOverlay,
        AccumulationOnly
    }
}
