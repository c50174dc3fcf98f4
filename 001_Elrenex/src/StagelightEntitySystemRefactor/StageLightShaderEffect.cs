/*
 * Byte enum of shader effect modes; None is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightShaderEffect : byte
    {
        None,
        Off,
        RandomMode
    }
}
