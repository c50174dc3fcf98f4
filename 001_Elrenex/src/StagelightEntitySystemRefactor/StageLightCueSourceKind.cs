/*
 * Byte enum of where a cue came from; Unknown is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightCueSourceKind : byte
    {
        Unknown,
        TimelineJson,
        ManualTest,
        EffectTestSequence
    }
}
