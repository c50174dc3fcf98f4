/*
 * Base class for keyboard key buttons that drives their visual feedback from pointer events: a
 * highlight image, a color tint on the icon or label, and a press scale. It expects a fixed child
 * layout. Child 0 holds the highlight Image, and child 1 holds either an Image icon or a
 * TextMeshProUGUI label; both are looked up again on every enable. Pressing a normal key invokes
 * onPointerDown with false, shrinks the key to 90% and tints it blue. Releasing restores the scale
 * and picks the hovered or idle look. Suggestion keys skip the callback and the scaling and only
 * toggle their highlight.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public abstract partial class BaseButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Invoked only from OnPointerDown on non-suggestion keys, and always with false.
        /// KeyboardKeyFunc subscribes to it.
        /// </summary>
        public Action<bool> onPointerDown;
        public TypeKey TypeKey { get; protected set; }
        public Image Highlight { get; protected set; }
        public Image Icon { get; protected set; }
        public TextMeshProUGUI Text { get; protected set; }
    
        protected virtual void Awake()
        {
            // The tag must exist in the project's tag list, or Unity throws here.
            gameObject.tag = "UI";
            // Captured once in Awake, so press and release scale relative to the authored size,
            // never a shrunken one.
            _originalScale = transform.localScale;
        }

        protected virtual void OnEnable()
        {
            // The child order is a precondition: a key with fewer than two children, or with no
            // Image on child 0, throws here.
            Highlight = transform.GetChild(0).GetComponent<Image>();
            Highlight.raycastTarget = false;
            Highlight.gameObject.SetActive(false);

            // An Image on child 1 makes the key icon-based; otherwise child 1 must carry a
            // TextMeshProUGUI. Turning off raycastTarget on the children keeps raycasts hitting
            // the key itself, which the hover check in OnPointerUp compares against.
            if (transform.GetChild(1).TryGetComponent(out Image image))
            {
                Icon = image;
                Icon.raycastTarget = false;  
            }
            else
            {
                Text = transform.GetChild(1).GetComponent<TextMeshProUGUI>();
                Text.raycastTarget = false;  
            }
        
            SetHighlightState(false, Color.white);  
        }
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (TypeKey == TypeKey.Suggestion) return;
            SetHighlightState(true, Color.black);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (TypeKey == TypeKey.Suggestion) return;
            SetHighlightState(false, Color.white);
        }

        // จัดการสีขอบเมื่อกด และปล่อยปุ่ม
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (TypeKey == TypeKey.Suggestion)
            {
                SetHighlightState(true, Color.white);
                return;
            }
            onPointerDown?.Invoke(false);
            // ทำให้ปุ่มมีขนาดเล็กลงหรือใหญ่ขึ้นเพื่อสร้างเอฟเฟคการกด
            transform.localScale = _originalScale * 0.9f;
            // The pressed tint is RGB (114, 165, 242) out of 255, for example 114/255 ≈ 0.447 for
            // red. The highlight is hidden while the key is pressed.
            SetHighlightState(false, new Color(114f / 255f, 165f / 255f, 242f / 255f));   
        }

        // ปล่อยปุ่มและเปลี่ยนเป็นสีขาว
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (TypeKey == TypeKey.Suggestion)
            {
                SetHighlightState(false, Color.white);
                return;
            }
            transform.localScale = _originalScale;
        
            // ถ้าเมาส์ยังอยู่เหนือปุ่ม → ทำให้ปุ่มเป็นสีขอบดำ
            if (eventData.pointerCurrentRaycast.gameObject == gameObject)
            {
                SetHighlightState(true, Color.black);
            }
            else
            {
                SetHighlightState(false, Color.white);  
            }
        }
        // ฟังก์ชันตั้งค่าสีและความสว่างของขอบ 
        protected void SetHighlightState(bool isHighlighted, Color color)
        {
            // การตั้งค่าการเปิด-ปิด Highlight
            if (Highlight != null)
            {
                Highlight.gameObject.SetActive(isHighlighted);
            }

            // การตั้งค่าสีของ Icon 
            if (Icon != null)
            {
                Icon.color = color;
            }

            // การตั้งค่าสีของ Text 
            if (Text != null)
            {
                Text.color = color;
            }
        }
    }
}
