/*
 * Byte enum of the colour effects a cue can apply; None is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightColorEffect : byte
    {
        None,
        StaticColor,
        Lerp,
        RandomPerLight,
        RandomPerBeam,
        PingPongColor
    }
}
