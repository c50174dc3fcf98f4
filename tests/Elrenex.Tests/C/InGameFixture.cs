using Elrenex.Features.Client.Runner;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.U;

namespace Elrenex.Tests.C
{
    /// <summary>
    /// The client as the host starts it, signed in and joined to a world's session, as a world card or match_found
    /// joins it: the session's server (in another process) has IN_GAME loaded, so the client loads it and the host
    /// builds the client's in-game scene.
    /// </summary>
    public static class InGameFixture
    {
        public static void Join(UiFixture ui, string session = "w-venue_Europe_1")
        {
            ui.Until(() => UiFixture.Shown<ClientRunner>() != null, 10, "client runner");
            ui.SignIn("player@example.com", "Player");
            UiFixture.Shown<ClientRunner>().OnJoinVrWorldSuccess(session, "w-venue");
            ui.Until(() => InGameLifeTimeScope.Instance != null && InGameLifeTimeScope.Instance.Container != null, 20, "in-game scope");
        }
    }
}
