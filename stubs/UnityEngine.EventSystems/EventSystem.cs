// Stand-in for Unity's EventSystem: holds the current one and the selected GameObject, and tells ISelectHandler/IDeselectHandler.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;
        public static EventSystem current
        {
            get => _current;
            set => _current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Disabling never clears the current one in this stub, unlike Unity, which drops a
        /// disabled EventSystem from current.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (_current == null) _current = this;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            var previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            var data = new BaseEventData(this);
            if (previous != null)
                foreach (var h in previous.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
        }
    }
}
