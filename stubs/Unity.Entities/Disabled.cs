// Stand-in for Unity.Entities' Disabled: a tag that hides an entity from queries unless they include disabled entities.
namespace Unity.Entities
{
    public struct Disabled : IComponentData
    {
    }
}
