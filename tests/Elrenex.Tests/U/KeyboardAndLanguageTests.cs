using System.Linq;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex.Core.Localization.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class KeyboardAndLanguageTests
    {
        static void Press(GameObject keyboard, string name) =>
            keyboard.GetComponentsInChildren<StateButton>(true).First(k => k.name == name).OnPointerDown(new PointerEventData(EventSystem.current));

        // J56: selecting an input field opens the in-world keyboard for it; value keys type their label (shifted for
        // one key), backspace deletes, Enter submits the field's text.
        [Fact]
        public void J56_KeyboardTypesIntoTheSelectedField() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            var email = UiFixture.Field<TMP_InputField>(login, "_emailInputField");
            email.text = "";
            email.ActivateInputField();
            // Shown for this field, its value keys wired by Setup.
            ui.Until(() => KeyboardScreen.Instance != null && KeyboardScreen.Instance.gameObject.activeInHierarchy && KeyboardScreen.Instance.InputField == email
                && KeyboardScreen.Instance.GetComponentsInChildren<StateButton>(true).Single(k => k.name == "a").onPointerDown != null, 10, "keyboard");
            var keyboard = KeyboardScreen.Instance;

            object submitted = null;
            keyboard.OnTextSubmitted += (sender, _) => submitted = sender;
            Press(keyboard.gameObject, "a");
            Press(keyboard.gameObject, "Shift");
            Press(keyboard.gameObject, "b");
            Press(keyboard.gameObject, "b");
            Press(keyboard.gameObject, "Backspace");
            Assert.Equal("aB", email.text);
            Press(keyboard.gameObject, "Enter");
            Assert.Equal("aB", submitted);
        });

        // J57: the UI starts with the project's English pack; the login panel's Vietnamese toggle loads that pack and
        // every localized text shows its text from it; the English toggle, one group with it, turns it off and brings
        // English back; a key the pack lacks shows the key.
        [Fact]
        public void J57_LanguageToggleReplacesTheTexts() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            // As a panel keys its field's placeholder.
            var placeholder = UiFixture.Field<TMP_InputField>(login, "_emailInputField").placeholder;
            var label = placeholder.GetComponent<LocalizedTextMeshPro>();
            label.UseCustomKey = true;
            label.LocalizationKey = "SignUp";
            var text = placeholder.GetComponent<TextMeshProUGUI>();
            Assert.Equal("Sign up", text.text);

            var vi = UiFixture.Field<Toggle>(login, "_viLangToggle");
            vi.isOn = true;
            Assert.Equal(CultureCodes.vi_VN, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("Đăng ký", text.text);
            UiFixture.Field<Toggle>(login, "_enLangToggle").isOn = true;
            Assert.False(vi.isOn);
            Assert.Equal(CultureCodes.en_US, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("Sign up", text.text);
            label.LocalizationKey = "NoSuchKey";
            Assert.Equal("NoSuchKey", text.text);
        });
    }
}
