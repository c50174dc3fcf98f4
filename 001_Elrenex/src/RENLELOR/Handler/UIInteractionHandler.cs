using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RENLELOR.Handler
{
    /// <summary>
    /// Turns per-pointer enter and exit into one hover state. onPointerEnter fires when the first
    /// tracked pointer arrives, and onPointerExit when the last tracked one leaves.
    /// </summary>
    public class UIInteractionHandler : MonoBehaviour,
                                        IPointerEnterHandler,
                                        IPointerExitHandler,
                                        IPointerClickHandler,
                                        IPointerDownHandler,
                                        IPointerUpHandler
    {
        // Event hooks
        public Action<GameObject> onPointerEnter;
        public Action<GameObject> onPointerExit;
        public Action<GameObject> onPointerClick;

        // Tracks up to two of the currently hovering pointers
        private int _pointerId1 = -999;
        private int _pointerId2 = -999;

        // Tracks if this UI is currently "hovered" by any pointer
        private bool isHovered = false;
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            int id = eventData.pointerId;

            // If we already saw this pointer ID, skip
            if (id == _pointerId1 || id == _pointerId2) return;

            // Store this pointer ID in whichever "slot" is free
            if (_pointerId1 == -999)
            {
                _pointerId1 = id;
            }
            else if (_pointerId2 == -999)
            {
                // With both slots full, a third pointer is never recorded, so its later exit is
                // ignored as well.
                _pointerId2 = id;
            }
            else
            {
                // Both slots are occupied by different pointers, ignore this event
                return;
            }

            // Only invoke the enter callback if it's the first pointer over the UI
            if (!isHovered)
            {
                isHovered = true;
                onPointerEnter?.Invoke(gameObject);
            }
        }

        /// <summary>
        /// The exit callback fires only once both slots are empty. An exit from an untracked
        /// pointer changes nothing.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            int id = eventData.pointerId;

            // If this is the pointer we tracked in slot #1, clear it
            if (_pointerId1 == id)
            {
                _pointerId1 = -999;
            }
            // Else if it's in slot #2, clear it
            else if (_pointerId2 == id)
            {
                _pointerId2 = -999;
            }
            else
            {
                // Pointer wasn't in either slot; ignore
                return;
            }

            // If no pointers remain hovering, and we were marked hovered, do the "exit" logic
            if (_pointerId1 == -999 && _pointerId2 == -999 && isHovered)
            {
                isHovered = false;
                onPointerExit?.Invoke(gameObject);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Fires on every click, whatever the hover state.
            onPointerClick?.Invoke(gameObject);
        }
        
        /// <summary>
        /// This is empty, but implementing the handler makes this object receive pointer-down, so
        /// the event does not reach a parent's handler.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        } 
        
        /// <summary>
        /// Clears tracking without raising onPointerExit. Listeners that show hover must reset
        /// their own state when this object is disabled.
        /// </summary>
        private void OnDisable()
        {
            _pointerId1 = -999;
            _pointerId2 = -999;
            isHovered = false;
        }

        public bool IsHovered()
        {
            return isHovered;
        }
    }
}
