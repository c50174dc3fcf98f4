/*
 * Turns pointer enter, exit and click events from the UI EventSystem into inspector-assignable
 * UnityEvents. The _isHovered flag makes enter and exit alternate, so each event fires once per
 * hover. Subclasses can override the virtual Handle methods to add behaviour around the events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Elrenex.Core.UI.Handler
{
    [AddComponentMenu("Event/Hover Handler", 30)]
    public class HoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// FormerlySerializedAs keeps listeners that were saved under the older field name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("onHoverEntered")]
        HoverEvent m_OnHoverEntered = new HoverEvent();
        
        [SerializeField, FormerlySerializedAs("onHoverExited")]
        HoverEvent m_OnHoverExited = new HoverEvent();
        
        [SerializeField]
        ClickEvent m_OnClick = new ClickEvent();

        bool _isHovered;

        public HoverEvent OnHoverEntered => m_OnHoverEntered;
        public HoverEvent OnHoverExited => m_OnHoverExited;
        public ClickEvent OnClick => m_OnClick;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Guards against repeated enter calls, so listeners see one enter per exit.
            if (!_isHovered)
            {
                _isHovered = true;
                HandleHoverEnter();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_isHovered)
            {
                _isHovered = false;
                HandleHoverExit();
            }
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks have no hover guard and fire on every click the EventSystem reports.
            HandleClick();
        }

        /// <summary>
        /// An override that does not call the base method stops the inspector listeners from
        /// firing.
        /// </summary>
        protected virtual void HandleHoverEnter()
        {
            m_OnHoverEntered.Invoke();
        }
        
        protected virtual void HandleHoverExit()
        {
            m_OnHoverExited.Invoke();
        }
        
        protected virtual void HandleClick()
        {
            m_OnClick.Invoke();
        }
        
        /// <summary>
        /// Unity serializes only concrete UnityEvent subclasses, so these empty types make the
        /// fields editable in the inspector.
        /// </summary>
        [System.Serializable]
        public class HoverEvent : UnityEvent{}
        [System.Serializable]
        public class ClickEvent : UnityEvent{}
    }
}
