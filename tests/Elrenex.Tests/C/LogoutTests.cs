using System.Collections.Generic;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;
using UnityEngine;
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

        // J62: going back to the user home without the reconnect flag logs the signed-in user out, and starts no world
        // join beside the logout.
        [Fact]
        public void BackToUserHomeWithoutReconnectLogsOutWithoutAJoin()
        {
            var logs = new List<string>();
            Application.LogCallback log = (condition, _, _) => logs.Add(condition);
            Application.logMessageReceived += log;
            try
            {
                UiFixture.Play(ui =>
                {
                    ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel");
                    ui.SignIn("ann@mail.test", "Ann");
                    var oldScope = ClientRootLifetimeScope.Instance;

                    UiFixture.Shown<ClientRunner>().BackToUserHome();
                    ui.Until(() => ClientRootLifetimeScope.Instance != oldScope && UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel again");
                    ui.Frames(30);

                    Assert.DoesNotContain(logs, l => l.Contains("[JoinWorldSession]") || l.Contains("Join World Failed"));
                });
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }
    }
}
