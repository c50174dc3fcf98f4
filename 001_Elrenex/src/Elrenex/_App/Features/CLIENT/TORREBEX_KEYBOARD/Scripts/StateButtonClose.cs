/*
 * Close-key button that sets its type, icon and label on the shared button base in Awake, then
 * replaces most of the base pointer handling. Hovering tints the label blue, pressing raises
 * onPointerDown with false, and releasing does nothing. Exit is the only event still handed to the
 * base.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public class StateButtonClose : BaseButton
    {
        [SerializeField] private TypeKey typeKey;
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _text;

        protected override void Awake()
        {
            // Awake does not call base.Awake, so all setup happens here, and _icon and _text must
            // be assigned or the raycastTarget lines throw.
            gameObject.tag = "UIHoverable";
            
            this.TypeKey = typeKey;
            Icon = _icon;
            // Turning off raycasts on the icon and label lets pointer events land on this button
            // instead of on its children.
            Icon.raycastTarget = false;
            Text = _text;
            Text.raycastTarget = false;
            SetHighlightState(false, Color.white);
        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Nếu là phím đặc biệt thì không highlight
            if (this.TypeKey == TypeKey.Suggestion)
            {
                return;
            }
    
            if (Text != null)
            {
                // The components 114/255, 165/255 and 242/255 give a light blue at full opacity.
                Text.color = new Color(114f/255f, 165f/255f, 242f/255f, 1f);
            }
        }
    
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Base press handling is skipped, and listeners only ever receive false.
            onPointerDown?.Invoke(false);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            
        }
    }
}
