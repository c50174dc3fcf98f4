// Stand-in for Fusion's IBeforeTick: called by the runner before each network tick.
namespace Fusion
{
    public interface IBeforeTick
    {
        void BeforeTick();
    }
}
