/*
 * Reference-counted highlight: starts add one and stops remove one, and the visual stays on while
 * the count is at least one. It is switched off in Awake. Extra stops push the count below zero,
 * so later starts must bring it back up to one before the highlight shows.
 */
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    public abstract class HighlightBase : MonoBehaviour
    {
        int _highlightCount;
        
        protected abstract void SetHighlightActive(bool value);

        protected virtual void Awake()
        {
            SetHighlightActive(false);
        }

        public void StartHighlight()
        {
            _highlightCount += 1;
            
            if (_highlightCount >= 1)
            {
                SetHighlightActive(true);
            }
        }

        public void StopHighlight()
        {
            _highlightCount -= 1;
            
            if (_highlightCount <= 0)
            {
                SetHighlightActive(false);
            }
        }
    }
}
