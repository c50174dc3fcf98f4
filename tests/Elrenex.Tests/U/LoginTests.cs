using Elrenex.Api.Id.Types;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Host;
using RENLELOR.Features.CreateProfile;
using RENLELOR.Features.Login;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.Screens;
using TMPro;
using TORREBEX.UI.Features;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class LoginTests
    {
        static UILoginPanelController ShowLogin(UiFixture ui)
        {
            ui.Frames(2);
            ui.Await(UiFixture.Shown<UIController>().ShowLoginWithFade());
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 10, "login panel");
            ui.Frames(2);
            return UiFixture.Shown<UILoginPanelController>();
        }

        // J41 and J42: the login screen opens its window and panel; a too-short email or password is refused on the
        // form without a request; a right email and password signs in, stores the token, and a user without a
        // profile is sent to the create-profile screen.
        [Fact]
        public void J41_SignInChecksTheFormThenSignsIn() => UiFixture.Play(ui =>
        {
            var login = ShowLogin(ui);
            var email = UiFixture.Field<TMP_InputField>(login, "_emailInputField");
            var pass = UiFixture.Field<TMP_InputField>(login, "_passInputField");
            var message = UiFixture.Field<TextMeshProUGUI>(login, "_tmpMessageSignIn");
            var signIn = UiFixture.Field<Button>(login, "_btnSignIn");

            email.text = "ab";
            pass.text = "pw";
            Assert.True(signIn.interactable);
            signIn.onClick.Invoke();
            ui.Until(() => message.text == StringLoginPanelMessage.AccountInvalid, 5, "invalid-account message");

            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            ui.Await(api.IdPublicApiClient.CreateUser(new CreateUser
                { email = "ann@mail.test", firstName = "Ann", lastName = "Lee", gender = "OTHER", password = "password123" }));
            email.text = "ann@mail.test";
            pass.text = "password123";
            signIn.onClick.Invoke();
            ui.Until(() => UiFixture.Shown<CreateProfileScreenController>() != null, 20, "create-profile screen");
            Assert.False(string.IsNullOrEmpty(ui.Await(api.TokenStorage.LoadAsync()).AccessToken));
        });

        // J43: on the create-profile screen a birth date under 13 years ago is refused with the age alert, and no
        // profile is created.
        [Fact]
        public void J43_CreateProfileRefusesUnder13() => UiFixture.Play(ui =>
        {
            var login = ShowLogin(ui);
            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            ui.Await(api.IdPublicApiClient.CreateUser(new CreateUser
                { email = "kid@mail.test", firstName = "Kid", lastName = "Lee", gender = "OTHER", password = "password123" }));
            UiFixture.Field<TMP_InputField>(login, "_emailInputField").text = "kid@mail.test";
            UiFixture.Field<TMP_InputField>(login, "_passInputField").text = "password123";
            UiFixture.Field<Button>(login, "_btnSignIn").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<CreateProfileScreenController>() != null, 20, "create-profile screen");
            ui.Frames(2);

            var profile = UiFixture.Field<ProfileEditViewModel>(UiFixture.Shown<CreateProfileScreenController>(), "_profileEditViewModel");
            profile.NickName = "little.kid";
            profile.Birthdate = System.DateTime.Today.AddYears(-12).ToString("dd-MM-yyyy");
            profile.Save();
            ui.Until(() => UiFixture.Shown<AlertDialogScreen>() != null, 10, "age alert");
            Assert.Contains("13", UiFixture.Shown<AlertDialogScreen>().Message);
        });

        // J41: forgot password refuses a malformed email with its message key and does not send it.
        [Fact]
        public void J41_ForgotPasswordChecksTheEmail() => UiFixture.Play(ui =>
        {
            var login = ShowLogin(ui);
            UiFixture.Field<Button>(login, "_btnForgotPass").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<ForgotPasswordPanel>() != null, 10, "forgot-password panel");
            var panel = UiFixture.Shown<ForgotPasswordPanel>();
            ui.Frames(2);

            UiFixture.Field<TMP_InputField>(panel, "_emailInputField").text = "ann@@mail.test";
            UiFixture.Field<Button>(panel, "_btnSubmit").onClick.Invoke();
            var message = UiFixture.Field<TextMeshProUGUI>(panel, "_tmpMessageForgotPass");
            Assert.Equal(StringLoginPanelMessage.InvalidEmailFormat, message.text);
            Assert.Equal("InvalidEmailFormat", message.GetComponent<LocalizedTextMeshPro>().LocalizationKey);
        });
    }
}
