// Stand-in for Unity's IPointerClickHandler: the pointer callback an EventSystem calls on a component.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
