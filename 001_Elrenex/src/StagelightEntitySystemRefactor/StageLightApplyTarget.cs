/*
 * What a stage-light value applies to; stored in one byte, with None as the default.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightApplyTarget : byte
    {
        None,
        Light,
        Beam
    }
}
