// Stand-in for Unity UI's legacy InputField: text that raises onValueChanged and onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        /// <summary>
        /// Never invoked in this stub; Unity raises it when editing ends.
        /// </summary>
        public SubmitEvent onEndEdit = new SubmitEvent();
        private string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }
    }
}
