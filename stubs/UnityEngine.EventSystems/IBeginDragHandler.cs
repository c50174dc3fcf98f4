// Stand-in for Unity's IBeginDragHandler: the pointer callback an EventSystem calls on a component.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
