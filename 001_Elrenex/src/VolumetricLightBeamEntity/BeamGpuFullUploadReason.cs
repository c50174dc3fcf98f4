/*
 * Byte enum of why a full GPU upload happened; None is zero.
 */
namespace VolumetricLightBeamEntity
{
    public enum BeamGpuFullUploadReason : byte
    {
        None,
        BufferRecreated,
        DirtyRatioExceeded,
        FragmentedPartialRanges
    }
}
