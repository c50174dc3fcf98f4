// Stand-in for Unity.Entities' SimulationSystemGroup: one of the three root groups a default World updates each frame.
namespace Unity.Entities
{
    public class SimulationSystemGroup : ComponentSystemGroup
    {
    }
}
