// Stand-in for Fusion's IBeforeUpdate: called by the runner at the start of each frame.
namespace Fusion
{
    public interface IBeforeUpdate
    {
        void BeforeUpdate();
    }
}
