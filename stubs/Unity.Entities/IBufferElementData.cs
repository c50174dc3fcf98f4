// Stand-in for Unity.Entities' IBufferElementData: marks the element type of a DynamicBuffer component.
namespace Unity.Entities
{
    public interface IBufferElementData { }
}
