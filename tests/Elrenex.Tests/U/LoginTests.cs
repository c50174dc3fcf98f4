using System.Linq;
using Elrenex.Api.Id.Types;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Shared.DataStorage;
using Elrenex.Tests.C;
using Fusion;
using RENLELOR.Features.CreateProfile;
using RENLELOR.Features.Login;
using RENLELOR.Features.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class LoginTests
    {
        // J41 and J42: the login screen opens its window and panel; the show-password toggle shows and masks the password; a too-short email or password is refused on the
        // form without a request; a right email and password signs in, stores the token, and a user without a
        // profile is sent to the create-profile screen.
        [Fact]
        public void J41_SignInChecksTheFormThenSignsIn() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            var email = UiFixture.Field<TMP_InputField>(login, "_emailInputField");
            var pass = UiFixture.Field<TMP_InputField>(login, "_passInputField");
            var message = UiFixture.Field<TextMeshProUGUI>(login, "_tmpMessageSignIn");
            var signIn = UiFixture.Field<Button>(login, "_btnSignIn");

            email.text = "ab";
            pass.text = "pw";
            // The show-password toggle shows the typed password; on again, it is masked.
            var hide = UiFixture.Field<Toggle>(login, "_toggleHideShowPass");
            hide.isOn = true;
            hide.isOn = false;
            Assert.Equal("pw", pass.textComponent.text);
            hide.isOn = true;
            Assert.Equal("**", pass.textComponent.text);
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

        // J12: the code tab shows the backend's six-digit device code in its slots; another signed-in device approves
        // it, and this client signs in as that user (auth_success over the socket, then its own socket with the token).
        [Fact]
        public void J12_CodeTabSignsInWhenAnotherDeviceApproves() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            var slots = UiFixture.Field<TextMeshProUGUI[]>(login, "_codeTexts");
            UiFixture.Field<Toggle>(login, "_codeTabToggle").isOn = true;
            ui.Until(() => slots.All(s => char.IsDigit(s.text, 0)), 10, "code shown");
            var code = string.Concat(slots.Select(s => s.text));
            lock (ui.Backend.Store.Lock) Assert.Contains(ui.Backend.Store.DeviceCodes.Values, c => c.UserCode == code);
            ui.Until(() => ui.Backend.OpenSocketCount(deviceCode: code) == 1, 10, "device socket");

            var (id, token) = ui.OtherUser("phone@mail.test", "phone.user");
            ui.Post("/sso/device/approve", token, "{\"user_code\":\"" + code + "\"}");
            ui.Until(() => ui.Backend.OpenSocketCount(userId: id) == 1, 10, "signed in as the approving user");
        });

        // J43: the create-profile form is filled by typing and choosing; Save turns on once it is complete; a birth date
        // under 13 years ago is refused with the age alert and no profile is created; an adult's profile is created
        // with the chosen country, the screen closes and the user joins the default world through the master server.
        [Fact]
        public void J43_CreateProfileFormChecksTheAgeThenCreatesTheProfile() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            ui.Await(api.IdPublicApiClient.CreateUser(new CreateUser
                { email = "kid@mail.test", firstName = "Kid", lastName = "Lee", gender = "OTHER", password = "password123" }));
            UiFixture.Field<TMP_InputField>(login, "_emailInputField").text = "kid@mail.test";
            UiFixture.Field<TMP_InputField>(login, "_passInputField").text = "password123";
            UiFixture.Field<Button>(login, "_btnSignIn").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<CreateProfileScreenController>() != null, 20, "create-profile screen");
            ui.Frames(2);

            var form = UiFixture.Shown<CreateProfileScreenController>();
            var save = UiFixture.Field<Button>(form, "_btnSave");
            var year = UiFixture.Field<TMP_Dropdown>(form, "dropdownYear");
            var country = UiFixture.Field<TMP_Dropdown>(form, "countryDropdown");
            UiFixture.Field<TMP_InputField>(form, "_inputFieldNickName").text = "little.kid";
            UiFixture.Field<TMP_Dropdown>(form, "dropdownMonth").value = 2;
            UiFixture.Field<TMP_Dropdown>(form, "dropdownDay").value = 4;
            year.value = year.options.FindIndex(o => o.text == (System.DateTime.Today.Year - 12).ToString());
            Assert.False(save.interactable);
            country.value = country.options.FindIndex(o => o.text == "Japan");
            Assert.True(save.interactable);
            save.onClick.Invoke();
            ui.Until(() => UiFixture.Shown<AlertDialogScreen>() != null, 10, "age alert");
            Assert.Contains("13", UiFixture.Shown<AlertDialogScreen>().Message);

            year.value = year.options.FindIndex(o => o.text == "2001");
            var server = new GameObject("world server").AddComponent<NetworkRunner>();
            ui.Await(server.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "w-venue_Europe_1" }));
            try
            {
                save.onClick.Invoke();
                ui.Until(() => UiFixture.Shown<CreateProfileScreenController>() == null, 10, "profile created");
                lock (ui.Backend.Store.Lock)
                {
                    var profile = Assert.Single(ui.Backend.Store.Profiles.Values);
                    Assert.Equal("little.kid", (string)profile["nick_name"]);
                    Assert.Equal("Japan", (string)profile["nation"]);
                    Assert.StartsWith("2001-03-05", (string)profile["birthday"]);
                }
                ui.Until(() => UiFixture.Shown<ClientDataStorage>().GetCurrentWorld()?.WorldId == "w-venue", 30, "default world joined");
            }
            finally
            {
                ui.Await(server.Shutdown());
            }
        }, JoinWorldTests.ServeVersionAndWorldPackage);

        // J41: sign-up takes an email whose top-level domain is longer than four letters, creates the account and
        // shows the success panel.
        [Fact]
        public void J41_SignUpTakesALongTopLevelDomain() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            UiFixture.Field<Button>(login, "_btnSignUp").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<SignUpPanel>() != null, 10, "sign-up panel");
            var panel = UiFixture.Shown<SignUpPanel>();
            ui.Frames(2);

            UiFixture.Field<TMP_InputField>(panel, "_firstNameInputField").text = "Ann";
            UiFixture.Field<TMP_InputField>(panel, "_lastNameInputField").text = "Lee";
            UiFixture.Field<TMP_InputField>(panel, "_emailInputField").text = "ann@mail.online";
            UiFixture.Field<TMP_InputField>(panel, "_passwordInputField").text = "Password1!";
            UiFixture.Field<TMP_InputField>(panel, "_confirmPassInputField").text = "Password1!";
            UiFixture.Field<Toggle>(panel, "_toggleTermsOfUse").isOn = true;
            UiFixture.Field<Button>(panel, "_btnSignUp").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<SignUpSuccessPanel>() != null, 10, "signed up");
            lock (ui.Backend.Store.Lock) Assert.Contains(ui.Backend.Store.Users.Values, u => u.Email == "ann@mail.online");
        });

        // J41: typing an email turns Submit on; forgot password refuses a malformed email with its message key and does
        // not send it; a right email is sent and the success panel shows.
        [Fact]
        public void J41_ForgotPasswordChecksTheEmail() => UiFixture.Play(ui =>
        {
            var login = ui.ShowLogin();
            UiFixture.Field<Button>(login, "_btnForgotPass").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<ForgotPasswordPanel>() != null, 10, "forgot-password panel");
            var panel = UiFixture.Shown<ForgotPasswordPanel>();
            ui.Frames(2);

            var email = UiFixture.Field<TMP_InputField>(panel, "_emailInputField");
            var submit = UiFixture.Field<Button>(panel, "_btnSubmit");
            Assert.False(submit.interactable);
            email.text = "ann@@mail.test";
            Assert.True(submit.interactable);
            submit.onClick.Invoke();
            var message = UiFixture.Field<TextMeshProUGUI>(panel, "_tmpMessageForgotPass");
            Assert.Equal(StringLoginPanelMessage.InvalidEmailFormat, message.text);
            Assert.Equal("InvalidEmailFormat", message.GetComponent<LocalizedTextMeshPro>().LocalizationKey);

            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            ui.Await(api.IdPublicApiClient.CreateUser(new CreateUser
                { email = "ann@mail.test", firstName = "Ann", lastName = "Lee", gender = "OTHER", password = "password123" }));
            email.text = "ann@mail.test";
            submit.onClick.Invoke();
            ui.Until(() => UiFixture.Shown<ForgotPassSuccessPanel>() != null, 10, "request sent");
        });
    }
}
