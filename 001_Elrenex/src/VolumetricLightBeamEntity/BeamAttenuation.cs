/*
 * Byte enum of beam attenuation curves; Linear is the default zero.
 */
namespace VolumetricLightBeamEntity
{
    public enum BeamAttenuation : byte
    {
        Linear,
        Quadratic,
        Blend
    }
}
