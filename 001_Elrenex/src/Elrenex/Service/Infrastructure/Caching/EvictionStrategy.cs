namespace Elrenex.Service.Infrastructure.Caching
{
    /// <summary>Which entry a full <see cref="TtlEntityCache"/> drops first.</summary>
    public enum EvictionStrategy
    {
        Lru,
        Fifo
    }
}
