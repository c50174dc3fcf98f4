// Stand-in for Unity UI's Slider: a clamped value that raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }

        /// <summary>
        /// Reclamping after a range change never raises onValueChanged here; Unity's Slider raises
        /// it when the clamp moves the value, and also redraws fill and handle.
        /// </summary>
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, false); } }

        public virtual float value
        {
            get => m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => m_MaxValue == m_MinValue ? 0f : (value - m_MinValue) / (m_MaxValue - m_MinValue);
            set => this.value = m_MinValue + (m_MaxValue - m_MinValue) * value;
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = Math.Clamp(input, lo, hi);
            if (m_WholeNumbers) v = (float)Math.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }
}
