/*
 * Byte enum of the scope that owns an effect; None is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightEffectOwner : byte
    {
        None,
        Layer,
        Group,
        Light
    }
}
