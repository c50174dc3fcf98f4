// Stand-in for Unity's IPointerExitHandler: the pointer callback an EventSystem calls on a component.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
