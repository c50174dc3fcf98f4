/*
 * Byte enum of 3D or 2D beams; Dim3D is the default zero.
 */
namespace VolumetricLightBeamEntity
{
    public enum BeamDimensions : byte
    {
        Dim3D,
        Dim2D
    }
}
