namespace Elrenex.Features.Client.StageLight
{
    /// <summary>Beam shape as the light-beam config names it; the numbers equal StageLightBeamShape's, which casts rely on.</summary>
    public enum ShapeBeamType : byte
    {
        Normal = 1,
        LazeRay = 2,
        LazeScanner = 3
    }
}
