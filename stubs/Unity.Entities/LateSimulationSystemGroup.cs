// Stand-in for Unity.Entities' LateSimulationSystemGroup: updated last inside the SimulationSystemGroup.
namespace Unity.Entities
{
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class LateSimulationSystemGroup : ComponentSystemGroup
    {
    }
}
