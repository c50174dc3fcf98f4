namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Where a "StreamObject" component's texture comes from.</summary>
    public enum SourceType
    {
        CAMERA,
        VIDEO,
        STREAM
    }
}
