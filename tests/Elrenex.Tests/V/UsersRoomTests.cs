using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Backend;
using Elrenex.Core.Networking.JsonRpc;
using Elrenex.Features.Server.Fusion.Runner;
using Elrenex.Features.Server.Sync;
using Elrenex.Service.Worlds;
using Fusion;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J83 users in room: UsersRoomManager on the server reports joins, quits and CCU to the master server,
    /// gives control to the owner or the longest-connected user, and shuts an emptied room down.</summary>
    public class UsersRoomTests
    {
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        static UserInWorldInfo User(string id) => new UserInWorldInfo { UserId = id, DisplayName = id + "-name" };

        [Fact]
        public async Task J83_joins_and_quits_reach_the_master_server_and_an_empty_room_shuts_down()
        {
            EngineLoop.Reset();
            var folder = Directory.CreateTempSubdirectory("elrenex-v-").FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), @"{ ""unity_token"": ""local-server"" }");
            await using var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);
            var rpc = new JsonRpcClient(backend.BaseUrl + "/rpc", 5001);

            var runnerObject = new GameObject("ServerRunner");
            runnerObject.SetActive(false);
            var runner = runnerObject.AddComponent<NetworkRunner>();
            Set(runnerObject.AddComponent<ServerRunner>(), "_jsonRpcClient", rpc);
            await runner.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "wvenue_1" });
            var worlds = new GameObject("Worlds");
            worlds.SetActive(false);
            var world = worlds.AddComponent<VrWorldApiHelper>();
            world.OwnerId = "owner";
            var prefabs = new GameObject("Prefabs") { hideFlags = HideFlags.DontSave };
            prefabs.SetActive(false);
            var prefab = new GameObject("UsersRoom");
            prefab.transform.SetParent(prefabs.transform, false);
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<UsersRoomManager>();
            var room = runner.Spawn(prefab, onBeforeSpawned: (_, o) =>
            {
                var m = o.GetComponent<UsersRoomManager>();
                Set(m, "_jsonRpcClient", rpc);
                Set(m, "_vrWorldApiHelper", world);
            }).GetComponent<UsersRoomManager>();

            async Task Calls(string method, int count)
            {
                for (var i = 0; i < 300 && backend.RpcCalls.Count(c => (string)c["method"] == method) < count; i++)
                {
                    EngineLoop.Tick();
                    await Task.Delay(10);
                }
                Assert.Equal(count, backend.RpcCalls.Count(c => (string)c["method"] == method));
            }

            var guest = PlayerRef.FromEncoded(1);
            var owner = PlayerRef.FromEncoded(2);
            await Calls("vrworld_ccu", 1);
            room.RPC_AddPlayer(guest, User("guest"));
            Assert.Equal(guest, room.ControlAuthority);
            room.RPC_AddPlayer(owner, User("owner"));
            Assert.Equal(owner, room.ControlAuthority);
            await Calls("join_world", 2);
            var join = backend.RpcCalls.Last(c => (string)c["method"] == "join_world")["params"];
            Assert.Equal("owner", (string)join["userId"]);
            Assert.Equal(2, (int)join["ccu"]);
            Assert.Equal("wvenue_1", (string)join["session"]);

            room.PlayerLeft(owner);
            Assert.Equal(guest, room.ControlAuthority);
            room.PlayerLeft(guest);
            await Calls("quit_world", 2);
            Assert.Equal(0, (int)backend.RpcCalls.Last(c => (string)c["method"] == "quit_world")["params"]["ccu"]);

            // The emptied room counts 30 seconds down, then the runner asks to be shut down.
            Assert.DoesNotContain(backend.RpcCalls, c => (string)c["method"] == "shutdown_world");
            for (var i = 0; i < 32; i++) EngineLoop.Tick(1f);
            await Calls("shutdown_world", 1);
        }
    }
}
