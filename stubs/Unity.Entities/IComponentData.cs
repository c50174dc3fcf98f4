// Stand-in for Unity.Entities' IComponentData: marks a component type (struct data or managed class).
namespace Unity.Entities
{
    public interface IComponentData { }
}
