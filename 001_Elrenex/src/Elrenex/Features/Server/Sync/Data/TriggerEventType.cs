namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Shape of a "TriggerEvent" volume.</summary>
    public enum TriggerEventType
    {
        BOX,
        SPHERE
    }
}
