using Elrenex.Core.Networking.Checker;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;
using TMPro;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class ConnectivityTests
    {
        // J64: in the client as the host starts it, the probe reports a lost connection when the backend's version
        // file cannot be read (an error answer counts as unreachable); the client scene's panel shows the lost texts,
        // and hides once the file answers again.
        [Fact]
        public void ProbeShowsLostAndReconnected() => UiFixture.Play(ui =>
        {
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel");
            var checker = UiFixture.Shown<NetworkConnectivityChecker>();
            var panel = UiFixture.Shown<NetworkConnectivityUIController>();
            var reachable = checker.ProbeUrl;
            ui.Until(() => checker.IsConnected, 10, "connected");

            checker.StopChecking();
            checker.ProbeUrl = ui.Backend.BaseUrl + "/missing";
            checker.StartChecking();
            ui.Until(() => !checker.IsConnected, 10, "lost");
            Assert.Equal(1f, panel.GetComponentInChildren<CanvasGroup>(true).alpha);
            Assert.Equal(panel.lostMsg, UiFixture.Field<TMP_Text>(panel, "titleText").text);
            Assert.Equal(panel.lostSubMsg, UiFixture.Field<TMP_Text>(panel, "messageText").text);

            checker.StopChecking();
            checker.ProbeUrl = reachable;
            checker.StartChecking();
            ui.Until(() => checker.IsConnected, 10, "reconnected");
            Assert.Equal(0f, panel.GetComponentInChildren<CanvasGroup>(true).alpha);
        });
    }
}
