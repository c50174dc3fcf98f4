using System;
using TMPro;
using TORREBEX.UI.Components;
using UnityEngine;
using Screen = TORREBEX.UI.Components.Screen;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    /// <summary>
    /// In-world keyboard screen. ScreenManager hands it the focused input field as config data;
    /// value keys (StateButtons with TypeKey.Value) type their label into that field and the
    /// function keys (KeyboardKeyFunc) edit it, switch layout, submit or close.
    /// </summary>
    public class KeyboardScreen : Screen
    {
        public enum TypeKeyboard
        {
            Normal
        }

        public static KeyboardScreen Instance { get; private set; }

        /// <summary>Raised on Enter with the submitted text as the sender.</summary>
        public event EventHandler OnTextSubmitted;
        public event EventHandler OnClosed;

        [SerializeField] private GameObject _letterKeys;
        [SerializeField] private GameObject _symbolKeys;

        public bool IsShifted { get; private set; }
        public bool IsCapsLocked { get; private set; }
        public TypeKeyboard CurrentType { get; private set; }
        public TMP_InputField InputField { get; private set; }

        protected virtual void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        protected override void OnDataReceived(object data)
        {
            if (data is TMP_InputField inputField) InputField = inputField;
        }

        public void Setup(TypeKeyboard typeKeyboard)
        {
            CurrentType = typeKeyboard;
            IsShifted = false;
            IsCapsLocked = false;
            ShowLetters(true);
            // Keys set their type in their own Awake, so value keys are wired here, once the keyboard
            // and its keys are up.
            foreach (var key in GetComponentsInChildren<BaseButton>(true))
            {
                if (key.TypeKey != TypeKey.Value || key.TryGetComponent<KeyboardKeyFunc>(out _)) continue;
                var valueKey = key;
                // Assigned, not added, so a keyboard set up again keeps one handler per key.
                valueKey.onPointerDown = _ => TypeKeyValue(valueKey);
            }
        }

        private void TypeKeyValue(BaseButton key)
        {
            var label = key.Text != null ? key.Text.text : key.name;
            if (string.IsNullOrEmpty(label)) return;
            var upper = IsShifted ^ IsCapsLocked;
            TypeText(upper ? label.ToUpperInvariant() : label.ToLowerInvariant());
            // Shift holds for one key only; CapsLock stays until pressed again.
            if (IsShifted) IsShifted = false;
        }

        public void TypeText(string value)
        {
            if (InputField == null) return;
            foreach (var ch in value) InputField.Append(ch);
        }

        public void FunctionKey(KeyboardKeyFunc key, bool isHolding)
        {
            switch (key.ButtonFunction)
            {
                case KeyboardKeyFunc.Function.Enter:
                    var text = InputField != null ? InputField.text : string.Empty;
                    InputField?.onSubmit.Invoke(text);
                    OnTextSubmitted?.Invoke(text, EventArgs.Empty);
                    break;
                case KeyboardKeyFunc.Function.Tab:
                    TypeText("\t");
                    break;
                case KeyboardKeyFunc.Function.Space:
                    TypeText(" ");
                    break;
                case KeyboardKeyFunc.Function.Backspace:
                    if (InputField != null && InputField.text.Length > 0)
                        InputField.text = InputField.text.Substring(0, InputField.text.Length - 1);
                    break;
                case KeyboardKeyFunc.Function.Shift:
                    IsShifted = !IsShifted;
                    break;
                case KeyboardKeyFunc.Function.CapsLock:
                    IsCapsLocked = !IsCapsLocked;
                    break;
                case KeyboardKeyFunc.Function.ABC:
                    ShowLetters(true);
                    break;
                case KeyboardKeyFunc.Function.Symbol:
                case KeyboardKeyFunc.Function.Symbol_Subkeys:
                    ShowLetters(false);
                    break;
                case KeyboardKeyFunc.Function.Previous:
                    IsShifted = false;
                    break;
                case KeyboardKeyFunc.Function.Next:
                    IsShifted = true;
                    break;
                case KeyboardKeyFunc.Function.Close:
                    InputField?.DeactivateInputField();
                    OnClosed?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        private void ShowLetters(bool letters)
        {
            IsShifted = false;
            if (_letterKeys != null) _letterKeys.SetActive(letters);
            if (_symbolKeys != null) _symbolKeys.SetActive(!letters);
        }
    }
}
