// Stand-in for Unity.Entities' PresentationSystemGroup: one of the three root groups a default World updates each frame.
namespace Unity.Entities
{
    public class PresentationSystemGroup : ComponentSystemGroup
    {
    }
}
