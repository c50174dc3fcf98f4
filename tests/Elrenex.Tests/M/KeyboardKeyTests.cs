/*
 * Checks that VR keyboard function keys reach the KeyboardScreen. Key builds each key under the
 * screen with highlight and label children, then sets its function. The test presses keys with
 * pointer events and reads the screen's shift and caps-lock state and the key's scale.
 */
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex.Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class KeyboardKeyTests
    {
        private static StateButton Key(Transform keyboard, KeyboardKeyFunc.Function function)
        {
            var key = new GameObject(function.ToString());
            // The key stays inactive until its children exist and its function is set, so its
            // components wake on a complete key.
            key.SetActive(false);
            key.transform.SetParent(keyboard);
            new GameObject("Highlight").AddComponent<Image>().transform.SetParent(key.transform);
            new GameObject("Label").AddComponent<TextMeshProUGUI>().transform.SetParent(key.transform);
            var button = key.AddComponent<StateButton>();
            SceneBuilder.Set(key.AddComponent<KeyboardKeyFunc>(), "buttonFunction", function);
            key.SetActive(true);
            return button;
        }

        // J106: pressing a function key of the VR keyboard reaches the keyboard screen, and the key
        // shrinks while held and gets its scale back on release.
        [Fact]
        public void FunctionKeysReachTheKeyboardScreen()
        {
            EngineLoop.Reset();
            var screen = new GameObject("KeyboardScreen").AddComponent<KeyboardScreen>();
            var shift = Key(screen.transform, KeyboardKeyFunc.Function.Shift);
            var caps = Key(screen.transform, KeyboardKeyFunc.Function.CapsLock);
            // One tick is needed before KeyboardScreen.Instance holds this screen.
            EngineLoop.Tick(0.02f);
            Assert.Same(screen, KeyboardScreen.Instance);

            var press = new PointerEventData(null);
            shift.OnPointerDown(press);
            Assert.True(screen.IsShifted);
            // A held key is scaled to 0.9, and release restores 1.
            Assert.Equal(0.9f, shift.transform.localScale.x, 3);
            shift.OnPointerUp(press);
            Assert.Equal(1f, shift.transform.localScale.x, 3);

            caps.OnPointerDown(press);
            caps.OnPointerUp(press);
            Assert.True(screen.IsCapsLocked);
            shift.OnPointerDown(press);
            // Once caps lock is on, pressing shift again leaves the screen not shifted.
            Assert.False(screen.IsShifted);
        }
    }
}
