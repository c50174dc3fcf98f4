// Stand-in for Unity UI's Scrollbar: a 0..1 value that raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        public ScrollEvent onValueChanged = new ScrollEvent();
        private float m_Value;
        /// <summary>
        /// Not clamped here; Unity keeps size within 0..1.
        /// </summary>
        public float size { get; set; }

        public float value
        {
            get => m_Value;
            set
            {
                float v = Math.Clamp(value, 0f, 1f);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
