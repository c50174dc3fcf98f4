// Stand-in for Unity's IPointerEnterHandler: the pointer callback an EventSystem calls on a component.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
