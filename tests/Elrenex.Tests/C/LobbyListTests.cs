using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.Fusion.Runner;
using Elrenex.Host;
using Elrenex.Shared.Config.Network;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class LobbyListTests
    {
        // J63: the lobby runner joins the session lobby and publishes the running sessions; a room row shows a
        // session's name and hands that name to its click handler.
        [Fact]
        public async Task LobbyListsRunningSessionsAndRowsPickThem()
        {
            var server = new GameObject("world server").AddComponent<NetworkRunner>();
            Assert.True((await server.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "w-venue_Europe_1" })).Ok);

            var config = ScriptableObject.CreateInstance<ElrenexNetworkConfig>();
            config.FusionConfigInfo = new FusionConfigInfo { LobbyName = "test-lobby" };
            var go = new GameObject("lobby");
            go.SetActive(false);
            go.AddComponent<NetworkRunner>();
            var lobby = go.AddComponent<SubClientRunner>();
            SceneBuilder.Set(lobby, "_elrenexNetworkConfig", config);
            List<SessionInfo> published = null;
            System.Action<List<SessionInfo>> onList = list => published = list;
            SubClientRunner.OnListSessionInfoRoom += onList;

            var row = new GameObject("row");
            row.SetActive(false);
            var item = row.AddComponent<UISelectRoomItem>();
            var label = new GameObject("label").AddComponent<TextMeshProUGUI>();
            var button = new GameObject("button").AddComponent<Button>();
            SceneBuilder.Set(item, "_txtRoomName", label);
            SceneBuilder.Set(item, "_btnSelectRoom", button);
            string picked = null;
            try
            {
                go.SetActive(true);
                for (var i = 0; i < 50 && published == null; i++)
                {
                    EngineLoop.Tick();
                    await Task.Delay(10);
                }
                var session = Assert.Single(published, s => s.Name == "w-venue_Europe_1");
                Assert.Same(published, SubClientRunner.listLatestRoomInfo);

                item.SetData(session, name => picked = name);
                row.SetActive(true);
                EngineLoop.Tick();
                button.onClick.Invoke();
                Assert.Equal("w-venue_Europe_1", picked);
            }
            finally
            {
                SubClientRunner.OnListSessionInfoRoom -= onList;
                await server.Shutdown();
                foreach (var o in new[] { server.gameObject, go, row, label.gameObject, button.gameObject })
                    if (o != null) Object.DestroyImmediate(o);
            }
        }
    }
}
