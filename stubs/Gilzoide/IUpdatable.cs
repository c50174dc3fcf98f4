// Stand-in for Gilzoide Update Manager's IUpdatable: an object updated by the manager once a frame.
namespace Gilzoide.UpdateManager
{
    public interface IUpdatable
    {
        void ManagedUpdate();
    }
}
