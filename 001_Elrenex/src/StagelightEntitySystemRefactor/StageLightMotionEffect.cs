/*
 * Byte enum of the motion effects a cue can use; None is the default zero.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightMotionEffect : byte
    {
        None,
        Wave,
        Rotate,
        CircleRotate,
        PingPong
    }
}
