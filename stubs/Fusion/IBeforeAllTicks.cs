// Stand-in for Fusion's IBeforeAllTicks: called by the runner before the frame's ticks.
namespace Fusion
{
    public interface IBeforeAllTicks
    {
        void BeforeAllTicks(bool resimulation, int tickCount);
    }
}
