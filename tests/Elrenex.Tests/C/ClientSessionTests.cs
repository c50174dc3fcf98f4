/*
 * Runs in UiFixture.Play and starts a Fusion NetworkRunner in server mode for one session. It
 * pushes a match_found notification naming that session into the shown NotificationScheduler and
 * waits for ClientRunner.OnServerChanged(true). It then checks that the client runner is connected
 * to that session, that the API user's CurrentWorldID holds the session name and that a loading
 * screen appears. The handler is removed and the server shut down in finally.
 */
using System;
using System.Collections.Generic;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Notifications;
using Elrenex.Features.Client.Runner;
using Elrenex.Tests.U;
using Fusion;
using RENLELOR.Features.Loading;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class ClientSessionTests
    {
        // J60: a match_found from the notification socket starts a Fusion client session on the world's server
        // session; the runner reports the server change, records the session and opens the loading screen.
        [Fact]
        public void MatchFoundStartsTheClientSession() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var server = new GameObject("world server").AddComponent<NetworkRunner>();
            // The server session must exist before the notification arrives, because the client
            // joins it by this exact name.
            ui.Await(server.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "w-venue_Europe_1" }));
            var changes = new List<bool>();
            Action<bool> onChanged = changes.Add;
            ClientRunner.OnServerChanged += onChanged;
            try
            {
                UiFixture.Shown<NotificationScheduler>().Add(
                    "{\"event\":\"match_found\",\"data\":{\"type\":\"match_found\",\"data\":{\"success\":true,\"session\":\"w-venue_Europe_1\",\"worldId\":\"w-venue\"}}}", true);
                ui.Until(() => changes.Contains(true), 10, "server changed");

                var runner = UiFixture.Shown<ClientRunner>();
                Assert.True(runner.IsGameConnnected());
                Assert.Equal("w-venue_Europe_1", runner.GetCurrentSessionName());
                // CurrentWorldID is expected to hold the session name, w-venue_Europe_1, not the
                // world id w-venue.
                Assert.Equal("w-venue_Europe_1", RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>().User.CurrentWorldID);
                ui.Until(() => UiFixture.Shown<LoadingWorldProgressScreen>() != null, 10, "loading screen");
            }
            finally
            {
                ClientRunner.OnServerChanged -= onChanged;
                ui.Await(server.Shutdown());
            }
        });
    }
}
