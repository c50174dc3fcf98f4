// Stand-in for Unity's IDragHandler: the pointer callback an EventSystem calls on a component.
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
