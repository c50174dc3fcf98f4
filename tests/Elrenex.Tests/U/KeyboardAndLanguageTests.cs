using System;
using System.IO;
using System.Linq;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Host;
using Elrenex.Shared.Utils;
using RENLELOR.Features.Login;
using TMPro;
using TORREBEX.UI.Features;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class KeyboardAndLanguageTests
    {
        static UILoginPanelController ShowLogin(UiFixture ui)
        {
            ui.Frames(2);
            ui.Await(UiFixture.Shown<UIController>().ShowLoginWithFade());
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 10, "login panel");
            ui.Frames(2);
            return UiFixture.Shown<UILoginPanelController>();
        }

        /// <summary>A key as the keyboard prefab holds it: highlight image first, then its label or icon.</summary>
        static StateButton Key(GameObject keyboard, string name, TypeKey type, KeyboardKeyFunc.Function? function = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(keyboard.transform, false);
            new GameObject("Highlight", typeof(RectTransform), typeof(Image)).transform.SetParent(go.transform, false);
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(go.transform, false);
            label.AddComponent<TextMeshProUGUI>().text = name;
            var key = go.AddComponent<StateButton>();
            SceneBuilder.Set(key, "typeKey", type);
            if (function != null) SceneBuilder.Set(go.AddComponent<KeyboardKeyFunc>(), "buttonFunction", function.Value);
            return key;
        }

        static void Press(GameObject keyboard, string name) =>
            keyboard.GetComponentsInChildren<StateButton>(true).Single(k => k.name == name).OnPointerDown(new PointerEventData(EventSystem.current));

        // J56: selecting an input field opens the in-world keyboard for it; value keys type their label (shifted for
        // one key), backspace deletes, Enter submits the field's text.
        [Fact]
        public void J56_KeyboardTypesIntoTheSelectedField() => UiFixture.Play(ui =>
        {
            var login = ShowLogin(ui);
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
        }, ui =>
        {
            var keyboard = ClientUi.Prefabs[typeof(KeyboardScreen)];
            Key(keyboard, "a", TypeKey.Value);
            Key(keyboard, "b", TypeKey.Value);
            Key(keyboard, "Shift", TypeKey.Function, KeyboardKeyFunc.Function.Shift);
            Key(keyboard, "Backspace", TypeKey.Function, KeyboardKeyFunc.Function.Backspace);
            Key(keyboard, "Enter", TypeKey.Function, KeyboardKeyFunc.Function.Enter);
        });

        // J57: the UI starts with the English pack; the login panel's Vietnamese toggle loads that pack and every
        // localized text shows its text from it; a key the pack lacks shows the key.
        [Fact]
        public void J57_LanguageToggleReplacesTheTexts() => UiFixture.Play(ui =>
        {
            var login = ShowLogin(ui);
            var label = UiFixture.Field<Button>(login, "_btnSignUp").GetComponentInChildren<LocalizedTextMeshPro>(true);
            var text = label.GetComponent<TextMeshProUGUI>();
            Assert.Equal("Sign up", text.text);

            UiFixture.Field<Toggle>(login, "_viLangToggle").isOn = true;
            Assert.Equal(CultureCodes.vi_VN, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("Đăng ký", text.text);
            label.LocalizationKey = "NoSuchKey";
            label.UseCustomKey = true;
            Assert.Equal("NoSuchKey", text.text);
        }, ui =>
        {
            Directory.CreateDirectory(Constant.LocalizationDirectory);
            File.WriteAllText(Path.Combine(Constant.LocalizationDirectory, "en_US.json"), "{ \"SignUp\": \"Sign up\" }");
            File.WriteAllText(Path.Combine(Constant.LocalizationDirectory, "vi_VN.json"), "{ \"SignUp\": \"Đăng ký\" }");
            var prefab = ClientUi.Prefabs[typeof(LoginPanel)].GetComponent<UILoginPanelController>();
            var label = UiFixture.Field<Button>(prefab, "_btnSignUp").GetComponentInChildren<TextMeshProUGUI>(true);
            label.text = "SignUp";
            label.gameObject.AddComponent<LocalizedTextMeshPro>();
        });
    }
}
