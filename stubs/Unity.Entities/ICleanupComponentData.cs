// Stand-in for Unity.Entities' ICleanupComponentData: a component that keeps a destroyed entity alive until removed.
namespace Unity.Entities
{
    public interface ICleanupComponentData : IComponentData { }
}
