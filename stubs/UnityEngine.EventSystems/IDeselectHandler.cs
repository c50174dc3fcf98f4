// Stand-in for Unity's IDeselectHandler: called when the EventSystem's selection changes.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
