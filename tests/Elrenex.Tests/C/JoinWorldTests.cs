using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Elrenex.Api.Id.Types;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Utils;
using Elrenex.Tests.U;
using Fusion;
using RENLELOR.Features.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class JoinWorldTests
    {
        static void SignIn(UiFixture ui)
        {
            ui.Frames(2);
            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            ui.Await(api.IdPublicApiClient.CreateUser(new CreateUser
                { email = "ann@mail.test", firstName = "Ann", lastName = "Lee", gender = "OTHER", password = "password123" }));
            Constant.SetDeviceId(Guid.NewGuid().ToString());
            Assert.NotNull(ui.Await(api.FetchTokenRequestAsync("ann@mail.test", "password123")).Item1);
        }

        internal static void ServeVersionAndWorldPackage(UiFixture ui)
        {
            lock (ui.Backend.Store.Lock)
            {
                ui.Backend.Store.Version = JsonNode.Parse("{\"minVersion\":\"0.1.0\",\"maintenanceMode\":false}");
                ui.Backend.Store.Resources.Add(new JsonObject { ["key"] = "venue-pack", ["version"] = "3", ["fileName"] = "venue.zip" });
            }
        }

        // J61: a world picked in the UI is looked up, its package link is set on the client runner, the master server
        // matches it to the world's session and the client session starts there; the world becomes the current one.
        [Fact]
        public void PickedWorldJoinsItsSessionThroughTheMasterServer() => UiFixture.Play(ui =>
        {
            SignIn(ui);
            var server = new GameObject("world server").AddComponent<NetworkRunner>();
            ui.Await(server.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "w-venue_Europe_1" }));
            var changes = new List<bool>();
            Action<bool> onChanged = changes.Add;
            ClientRunner.OnServerChanged += onChanged;
            try
            {
                var requester = UiFixture.Shown<JoinWorldRequester>();
                var world = ui.Await(requester.GetWorldInfoById("w-venue"));
                requester.SendJoinWorldRequest(world);
                ui.Until(() => changes.Contains(true), 20, "session started");

                var runner = UiFixture.Shown<ClientRunner>();
                Assert.StartsWith(ui.Backend.BaseUrl + "/files/venue.zip", runner.LinkProjectFile);
                Assert.True(runner.IsGameConnnected());
                Assert.Equal("w-venue_Europe_1", runner.GetCurrentSessionName());
                ui.Frames(2);
                Assert.Equal("w-venue", UiFixture.Shown<ClientDataStorage>().GetCurrentWorld().WorldId);
            }
            finally
            {
                ClientRunner.OnServerChanged -= onChanged;
                ui.Await(server.Shutdown());
            }
        }, ServeVersionAndWorldPackage);

        // J61: while the master server has no session for the world yet, the requester counts down: after 5 s it asks
        // for the join info, after 10 s it shows the timeout alert and raises the timeout event; no session starts.
        [Fact]
        public void UnmatchedJoinShowsTheTimeoutAlert() => UiFixture.Play(ui =>
        {
            SignIn(ui);
            // Matchmaking still runs: the master server answers the join with no session.
            lock (ui.Backend.Store.Lock) ui.Backend.Store.WorldSessions["w-venue"] = "";
            var requester = UiFixture.Shown<JoinWorldRequester>();
            var world = ui.Await(requester.GetWorldInfoById("w-venue"));
            var timedOut = false;
            Action onTimedOut = () => timedOut = true;
            JoinWorldRequester.OnJoinWorldTimedOut += onTimedOut;
            requester.SendJoinWorldRequest(world);
            // Nor does the join info name a session yet.
            ui.Until(() => { lock (ui.Backend.Store.Lock) return ui.Backend.Store.LastJoin.Count == 1; }, 10, "join asked");
            lock (ui.Backend.Store.Lock) ui.Backend.Store.LastJoin.Clear();
            ui.Until(() => UiFixture.Shown<AlertDialogScreen>() != null, 30, "timeout alert");
            Assert.Equal("Connect to server timeout !", UiFixture.Shown<AlertDialogScreen>().Message);
            Assert.False(UiFixture.Shown<ClientRunner>().IsGameConnnected());
            JoinWorldRequester.OnJoinWorldTimedOut -= onTimedOut;
            Assert.True(timedOut);
        }, ServeVersionAndWorldPackage);

        static void SignInOnTheLoginPanel(UiFixture ui)
        {
            var login = ui.ShowLogin();
            UiFixture.Field<TMP_InputField>(login, "_emailInputField").text = "bea@mail.test";
            UiFixture.Field<TMP_InputField>(login, "_passInputField").text = "password123";
            UiFixture.Field<Button>(login, "_btnSignIn").onClick.Invoke();
        }

        // J42: a user with a profile who signs in on the login panel is taken to the default world the host's settings
        // name (--world): its session starts and it becomes the current world.
        [Fact]
        public void SignInWithAProfileJoinsTheDefaultWorld() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            ui.OtherUser("bea@mail.test", "bea.lee");
            var server = new GameObject("world server").AddComponent<NetworkRunner>();
            ui.Await(server.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "w-venue_Europe_1" }));
            try
            {
                SignInOnTheLoginPanel(ui);
                ui.Until(() => UiFixture.Shown<ClientDataStorage>().GetCurrentWorld()?.WorldId == "w-venue", 30, "default world joined");
                Assert.Equal("w-venue_Europe_1", UiFixture.Shown<ClientRunner>().GetCurrentSessionName());
            }
            finally
            {
                ui.Await(server.Shutdown());
            }
        }, ServeVersionAndWorldPackage);

        // J42: a user whose profile names an avatar that no longer exists gets the first featured avatar on sign-in; the
        // profile is kept and the default world is joined once.
        [Fact]
        public void SignInWithAMissingAvatarTakesAFeaturedOneAndJoinsOnce() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var (id, _) = ui.OtherUser("bea@mail.test", "bea.lee");
            lock (ui.Backend.Store.Lock) ui.Backend.Store.Profiles[id]["avatar_id"] = "av-gone";
            var server = new GameObject("world server").AddComponent<NetworkRunner>();
            ui.Await(server.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "w-venue_Europe_1" }));
            var joins = 0;
            Action onJoin = () => joins++;
            Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeLoader.OnJoinUserHome += onJoin;
            try
            {
                SignInOnTheLoginPanel(ui);
                var storage = UiFixture.Shown<ClientDataStorage>();
                ui.Until(() => storage.GetCurrentWorld()?.WorldId == "w-venue", 30, "default world joined");
                ui.Frames(30);
                Assert.Equal(1, joins);
                Assert.Equal("av-1", storage.CurrentAvatar.id);
                Assert.Equal(id, storage.PlayerProfile?.UserId);
            }
            finally
            {
                Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeLoader.OnJoinUserHome -= onJoin;
                ui.Await(server.Shutdown());
            }
        }, ServeVersionAndWorldPackage);
    }
}
