/*
 * Byte enum of beam blending modes; Additive is the default zero.
 */
namespace VolumetricLightBeamEntity
{
    public enum BeamBlendingMode : byte
    {
        Additive,
        SoftAdditive,
        TraditionalTransparency
    }
}
