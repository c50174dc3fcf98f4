/*
 * Byte enum of flat or gradient beam colouring; Flat is the default.
 */
namespace VolumetricLightBeamEntity
{
    public enum BeamColorMode : byte
    {
        Flat,
        Gradient
    }
}
