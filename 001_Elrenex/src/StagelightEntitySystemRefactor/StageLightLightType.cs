/*
 * Byte enum of single-beam or multi-beam lights; SingleBeam is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightLightType : byte
    {
        SingleBeam,
        MultiBeam
    }
}
