// Stand-in for Unity's IEventSystemHandler: the base of the event handler interfaces.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
