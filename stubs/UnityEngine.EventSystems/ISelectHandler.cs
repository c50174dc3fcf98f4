// Stand-in for Unity's ISelectHandler: called when the EventSystem's selection changes.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
