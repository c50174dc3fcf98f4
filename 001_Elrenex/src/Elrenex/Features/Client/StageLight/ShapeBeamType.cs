namespace Elrenex.Features.Client.StageLight
{
    public enum ShapeBeamType : int
    {
        Normal,
        LazeRay,
        LazeScanner
    }
}
