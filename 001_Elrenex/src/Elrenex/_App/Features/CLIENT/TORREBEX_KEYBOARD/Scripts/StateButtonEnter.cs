/*
 * Enter-key button that, like the close key, sets the shared base fields itself in Awake and
 * overrides every pointer handler. Hover shows the highlight image. Pressing shrinks the key to
 * 90%, hides the highlight and raises onPointerDown with false, and releasing restores the saved
 * scale. Both scales come from the value saved in Awake, so repeated presses do not compound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public class StateButtonEnter : BaseButton
    {
        [SerializeField] private TypeKey typeKey;
        [SerializeField] private Image _icon;
        [SerializeField ]private Image _highlight;
        
        protected override void Awake()
        {
            // base.Awake is not called, so _icon and _highlight must be assigned or the
            // raycastTarget lines throw.
            gameObject.tag = "UIHoverable";
            
            this.TypeKey = typeKey;
            Icon = _icon;
            Icon.raycastTarget = false;
            Highlight = _highlight;
            Highlight.raycastTarget = false;
            // The scale is saved once here, so a key at (1,1,1) becomes (0.9,0.9,0.9) while held
            // and returns to (1,1,1) on release.
            _originalScale = transform.localScale; 
            SetHighlightState(false, Color.white);
        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Nếu là phím đặc biệt thì không highlight
            if (this.TypeKey == TypeKey.Suggestion)
            {
                return;
            }
    
            // This class never assigns Text, so the tint depends on a label set elsewhere.
            if (Text != null)
            {
                Text.color = new Color(114f/255f, 165f/255f, 242f/255f, 1f);
            }
            
            SetHighlightState(true, Color.white);
        }
    
        public override void OnPointerExit(PointerEventData eventData)
        {
            SetHighlightState(false, Color.white);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            transform.localScale = _originalScale * 0.9f;
            // The highlight stays hidden after release until the pointer enters again.
            SetHighlightState(false, Color.white);
            onPointerDown?.Invoke(false);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            transform.localScale = _originalScale;
            SetHighlightState(false, Color.white);
        }
    }
}
