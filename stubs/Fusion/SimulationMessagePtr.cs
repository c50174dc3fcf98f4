// Stand-in for Fusion's SimulationMessagePtr.
namespace Fusion
{
    public struct SimulationMessagePtr
    {
    }
}
