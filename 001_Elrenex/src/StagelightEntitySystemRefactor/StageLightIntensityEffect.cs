/*
 * Byte enum of the intensity effects a cue can use; None is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightIntensityEffect : byte
    {
        None,
        Lerp,
        SpectrumBased,
        PingPongIntensity,
        Alternating,
        WaveIntensity
    }
}
