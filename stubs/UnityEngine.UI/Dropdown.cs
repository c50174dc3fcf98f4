// Stand-in for Unity UI's legacy Dropdown: options and a value that raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        private int m_Value;

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            int v = options.Count == 0 ? 0 : Math.Clamp(input, 0, options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public void AddOptions(List<string> texts)
        {
            foreach (var t in texts) options.Add(new OptionData(t));
        }

        public void AddOptions(List<OptionData> list) => options.AddRange(list);
        public void ClearOptions() { options.Clear(); m_Value = 0; }
        /// <summary>
        /// Does nothing here; Unity's Dropdown redraws its caption text and image from the chosen
        /// option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
