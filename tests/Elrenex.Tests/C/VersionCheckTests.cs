using System.Text.Json.Nodes;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;
using RENLELOR.Features.Screens;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class VersionCheckTests
    {
        // J65: the client as the host starts it checks the backend's version file before the intro: in maintenance
        // it shows the maintenance alert with the file's message and never reaches the login screen.
        [Fact]
        public void MaintenanceStopsTheIntroWithAnAlert() => UiFixture.Play(ui =>
        {
            ui.Until(() => UiFixture.Shown<AlertDialogScreen>() != null, 30, "alert");
            var alert = UiFixture.Shown<AlertDialogScreen>();
            Assert.Equal("Maintaining", alert.Title);
            Assert.Equal("Back at noon", alert.Message);
            ui.Frames(30);
            Assert.Null(UiFixture.Shown<UILoginPanelController>());
        }, beforeStart: ui =>
        {
            lock (ui.Backend.Store.Lock)
                ui.Backend.Store.Version = JsonNode.Parse("{\"minVersion\":\"0.1.0\",\"maintenanceMode\":true,\"maintenanceMessage\":\"Back at noon\"}");
        });
    }
}
