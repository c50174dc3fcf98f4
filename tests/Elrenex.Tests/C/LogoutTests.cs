using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class LogoutTests
    {
        // J62: logging out (here without the API call) of the client as the host starts it clears the auto-login and
        // device-code prefs, destroys the kept client scene's objects and reloads the loading and client scenes: the
        // host builds the client scene again, and its new scopes bring the login screen back.
        [Fact]
        public void LogoutReloadsTheClientSceneToTheLoginScreen() => UiFixture.Play(ui =>
        {
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel");
            var oldScope = ClientRootLifetimeScope.Instance;
            var oldRunner = UiFixture.Shown<ClientRunner>();
            Constant.SetIsAutoLogin(true);
            Constant.SetDeviceByCodeId("device-1");

            oldRunner.Logout(false);
            ui.Until(() => ClientRootLifetimeScope.Instance != oldScope && UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel again");

            Assert.True(oldScope == null);
            Assert.True(oldRunner == null);
            Assert.NotNull(ClientRootLifetimeScope.Instance.Container);
            Assert.NotNull(UiFixture.Shown<LoginScreen>());
            Assert.False(Constant.GetAutoLoginStatus());
            Assert.Equal(string.Empty, Constant.GetDeviceByCodeId());
        });
    }
}
