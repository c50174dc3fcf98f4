// Stand-in for Fusion's IAfterAllTicks: called by the runner after the frame's ticks.
namespace Fusion
{
    public interface IAfterAllTicks
    {
        void AfterAllTicks(bool resimulation, int tickCount);
    }
}
