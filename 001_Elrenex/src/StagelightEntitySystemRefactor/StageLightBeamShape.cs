/*
 * Beam kind, stored in one byte, with Unknown as the default value.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightBeamShape : byte
    {
        Unknown,
        Normal,
        LaserRay,
        LaserScanner
    }
}
