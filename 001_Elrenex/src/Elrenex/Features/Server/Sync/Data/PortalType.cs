namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Shape of a "Portal" trigger volume.</summary>
    public enum PortalType
    {
        Box,
        Sphere
    }
}
