// Stand-in for Unity UI's ScrollRect: content, viewport and a normalized position that raises onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public Scrollbar verticalScrollbar;
        public Scrollbar horizontalScrollbar;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 velocity { get; set; }

        private Vector2 m_Normalized = new Vector2(0f, 1f);
        public Vector2 normalizedPosition
        {
            get => m_Normalized;
            // Only stored and announced at once here; Unity moves the content to match and raises
            // onValueChanged later, in its LateUpdate.
            set
            {
                if (m_Normalized.x == value.x && m_Normalized.y == value.y) return;
                m_Normalized = value;
                onValueChanged.Invoke(value);
            }
        }

        public float verticalNormalizedPosition
        {
            get => m_Normalized.y;
            set => normalizedPosition = new Vector2(m_Normalized.x, value);
        }

        public float horizontalNormalizedPosition
        {
            get => m_Normalized.x;
            set => normalizedPosition = new Vector2(value, m_Normalized.y);
        }

        public void StopMovement() => velocity = new Vector2(0f, 0f);
    
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
    }
}
