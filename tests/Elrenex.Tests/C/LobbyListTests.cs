using Elrenex.Core.Fusion.Runner;
using Elrenex.Tests.U;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class LobbyListTests
    {
        // J63: in a joined world, the scene's lobby runner joins the session lobby and publishes the running sessions
        // (the world's own among them), which the room-select popup lists.
        [Fact]
        public void LobbyListsRunningSessions() => InGameFixture.Play(ui =>
        {
            ui.Until(() => SubClientRunner.listLatestRoomInfo.Exists(s => s.Name == "w-venue_Europe_1"), 10, "session listed");
            Assert.NotNull(UiFixture.Shown<SubClientRunner>());
        }, beforeJoin: ui => SubClientRunner.listLatestRoomInfo = new System.Collections.Generic.List<Fusion.SessionInfo>());
    }
}
