using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Runner;
using Elrenex.Tests.U;
using TMPro;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class HomePortalTests
    {
        private const string Data = @"{
  ""users"": [ { ""id"": ""u-pat"", ""email"": ""pat@mail.test"", ""password"": ""password123"", ""firstName"": ""Pat"", ""lastName"": ""Lee"" } ],
  ""worlds"": [ { ""world_id"": ""w-park"", ""owner_id"": ""creator"", ""template_key"": ""park-pack"", ""template_version"": ""1"", ""metadata"": { ""name"": ""Quiet Park"" } } ],
  ""resources"": [ { ""key"": ""venue-pack"", ""version"": ""3"", ""fileName"": ""venue.zip"" }, { ""key"": ""park-pack"", ""version"": ""1"", ""fileName"": ""park.zip"" } ]
}";

        // J104: when the home environment is loaded, the client scene's portal fetcher puts the
        // backend's trending worlds on the home portals (a portal without a world stays hidden),
        // and the player entering a portal asks the master server to join that portal's world,
        // once, also after the home was loaded again in the same scene.
        [Fact]
        public void TrendingWorldsGoOnPortalsAndEnteringOneJoinsItsWorld() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            ui.Await(api.FetchTokenRequestAsync("pat@mail.test", "password123"));
            var portals = Enumerable.Range(1, 3).Select(i => new GameObject("Elrenex_BFX_Portal_" + i)).ToArray();
            string joinRequested = null;
            var joins = 0;
            Action<string> onJoin = id => { joinRequested = id; joins++; };
            JoinWorldRequester.OnSendJoinWorldSuccess += onJoin;
            try
            {
                // As EnvironmentManager raises it once the home environment's scene is set up.
                var homeLoadDone = (Action)typeof(EnvironmentManager).GetField(nameof(EnvironmentManager.OnUserHomeLoadDone), BindingFlags.Static | BindingFlags.NonPublic)
                    .GetValue(null);
                homeLoadDone();
                ui.Until(() => portals[0].activeSelf && portals[1].activeSelf, 10, "portals shown");
                homeLoadDone();
                ui.Until(() => portals[0].activeSelf && portals[1].activeSelf, 10, "portals shown again");
                Assert.Equal("Neon Venue", portals[0].GetComponentInChildren<TextMeshPro>().text);
                Assert.Equal("Quiet Park", portals[1].GetComponentInChildren<TextMeshPro>().text);
                Assert.False(portals[2].activeSelf);

                var player = new GameObject("Player") { layer = LayerMask.NameToLayer("Player") }.AddComponent<CapsuleCollider>();
                portals[1].SendMessage("OnTriggerEnter", player);
                ui.Until(() => joinRequested != null, 10, "join request");
                Assert.Equal("w-park", joinRequested);
                ui.Until(() => { lock (ui.Backend.Store.Lock) return ui.Backend.Store.LastJoin.TryGetValue("u-pat", out var j) && (string)j["worldId"] == "w-park"; }, 10, "master-server join");
                ui.Frames(30);
                Assert.Equal(1, joins);
            }
            finally
            {
                JoinWorldRequester.OnSendJoinWorldSuccess -= onJoin;
            }
        }, ui =>
        {
            var file = Path.Combine(ui.Folder, "home.json");
            File.WriteAllText(file, Data);
            ui.Backend.Store.Load(file);
        });
    }
}
