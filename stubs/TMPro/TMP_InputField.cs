// Stand-in for TextMesh Pro's TMP_InputField: text with its events; typed characters pass the content type, limit and validator.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public TMP_InputValidator inputValidator { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public int caretPosition { get; set; }
        public int stringPosition { get; set; }

        [SerializeField] private string m_Text = "";
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            caretPosition = stringPosition = m_Text.Length;
            ForceLabelUpdate();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        /// <summary>Types one character at the caret as a key press would: the limit and validator decide.</summary>
        public void Append(char ch)
        {
            if (readOnly) return;
            if (characterLimit > 0 && m_Text.Length >= characterLimit) return;
            string t = m_Text;
            int pos = Math.Clamp(stringPosition, 0, t.Length);
            // In this stub, any non-null inputValidator handles the character, and
            // characterValidation and contentType are never checked. TextMesh Pro uses
            // inputValidator only when characterValidation is CustomValidator.
            if (inputValidator != null)
            {
                if (inputValidator.Validate(ref t, ref pos, ch) == (char)0) return;
                SetText(t, true);
                caretPosition = stringPosition = pos;
                return;
            }
            SetText(t.Insert(pos, ch.ToString()), true);
            caretPosition = stringPosition = pos + 1;
        }

        /// <summary>
        /// In this stub, focus is set at once and onSelect fires from this call, whereas TextMesh
        /// Pro defers activation to its next update.
        /// </summary>
        public void ActivateInputField()
        {
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        public void ForceLabelUpdate()
        {
            // The label shows the text as the content type says: masked for a password.
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        public virtual void OnSelect(BaseEventData eventData) => ActivateInputField();
        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();
    }
}
