// Stand-in for Unity UI's Selectable: interactable flag, target graphic, and selection through the EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Graphic targetGraphic { get; set; }
        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        /// <summary>
        /// Ignores parent CanvasGroups here; in Unity a non-interactable group makes this false.
        /// </summary>
        public bool IsInteractable() => m_Interactable && isActiveAndEnabled;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
