/*
 * Byte enum of the beam pattern effects; None is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightPatternEffect : byte
    {
        None,
        Cone,
        Fan
    }
}
