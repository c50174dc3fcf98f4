// Stand-in for Unity.Entities' InitializationSystemGroup: one of the three root groups a default World updates each frame.
namespace Unity.Entities
{
    public class InitializationSystemGroup : ComponentSystemGroup
    {
    }
}
