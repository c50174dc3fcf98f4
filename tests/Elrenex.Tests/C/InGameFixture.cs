using System;
using System.Reflection;
using System.Text.Json.Nodes;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Datas;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;

namespace Elrenex.Tests.C
{
    /// <summary>
    /// The client as the host starts it, signed in and joined to a world picked in the UI (J61: master-server join,
    /// Fusion session): the session's server (in another process) has IN_GAME loaded, so the client loads it and the
    /// host builds the client's in-game scene.
    /// </summary>
    public static class InGameFixture
    {
        /// <summary>Runs the body in the joined world (the backend serves the version file and the world's package).</summary>
        public static void Play(Action<UiFixture> body, Action<UiFixture> beforeJoin = null) => UiFixture.Play(ui =>
        {
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel");
            beforeJoin?.Invoke(ui);
            ui.SignIn("player@example.com", "Player");
            var requester = UiFixture.Shown<JoinWorldRequester>();
            requester.SendJoinWorldRequest(ui.Await(requester.GetWorldInfoById("w-venue")));
            ui.Until(() => InGameLifeTimeScope.Instance != null && InGameLifeTimeScope.Instance.Container != null, 20, "in-game scope");
            body(ui);
        }, beforeStart: ui =>
        {
            lock (ui.Backend.Store.Lock)
            {
                ui.Backend.Store.Resources.Add(new JsonObject { ["key"] = "venue-pack", ["version"] = "3", ["fileName"] = "venue.zip" });
            }
        });

        /// <summary>The layout loader's event, as raised when the world's package is read (J80).</summary>
        public static void Loaded(RoomLayoutData layout) =>
            ((Action<RoomLayoutData>)typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))(layout);
    }
}
