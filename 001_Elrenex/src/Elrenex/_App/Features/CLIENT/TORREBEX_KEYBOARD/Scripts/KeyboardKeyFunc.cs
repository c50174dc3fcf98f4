/*
 * Marks a keyboard button with a function such as Enter, Shift or Backspace and forwards its
 * presses to the KeyboardScreen singleton. Start subscribes to the sibling BaseButton's
 * onPointerDown, so each non-suggestion press calls KeyboardScreen.Instance.FunctionKey with this
 * component and the holding flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    [RequireComponent(typeof(Button))]
    public class KeyboardKeyFunc : MonoBehaviour
    {
        public enum Function
        {
            Enter,
            Tab,
            ABC,
            Symbol,
            Symbol_Subkeys,
            Previous,
            Next,
            Close,
            Dictate,
            Shift,
            CapsLock,
            Space,
            Backspace,
            UNDEFINED
        }

        /// <summary>
        /// Keeps values that scenes saved under the old field name when they load.
        /// </summary>
        [FormerlySerializedAs("m_ButtonFunction")]
        [SerializeField]
        private Function buttonFunction = Function.UNDEFINED;

        public Function ButtonFunction => buttonFunction;

        private void Start()
        {
            // A key with no BaseButton is never subscribed, so its presses call nothing.
            if (gameObject.TryGetComponent<BaseButton>(out var button))
            {
                button.onPointerDown += FireFunctionKey;
            }
        }

        // Fires the function key when the button is pressed down
        private void FireFunctionKey(bool isHolding)
        {
            KeyboardScreen.Instance.FunctionKey(this, isHolding);
        }
    }
}
