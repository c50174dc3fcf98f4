using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Backend;
using Elrenex.Features.Server.Fusion.Runner;
using Elrenex.Features.Server.Sync;
using Elrenex.Host;
using Elrenex.Service.Worlds;
using Fusion;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Elrenex.Tests.V
{
    /// <summary>J83 users in room: the room config object the server runner spawns tracks who is in the room, reports
    /// joins and quits to the master server, gives control to the owner or the earliest joiner, and shuts an emptied
    /// room down.</summary>
    public class UsersRoomTests
    {
        [Fact]
        public async Task J83_joins_and_quits_set_control_authority_reach_the_master_server_and_an_empty_room_shuts_down()
        {
            EngineLoop.Reset();
            var folder = Directory.CreateTempSubdirectory("elrenex-v-").FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), @"{ ""unity_token"": ""local-server"" }");
            await using var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);
            // As in the program, the room's `await`s continue on the thread that runs the frames: this one.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try { Run(backend); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        static void Run(BackendServer backend)
        {

            // The server scene, less the runner's start (it reads the session from the process's command line).
            var scene = ServerScene.Build(new HostSettings { Backend = backend.BaseUrl });
            var serverRunner = Object.FindObjectsByType<ServerRunner>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single();
            EngineLoop.ActivateTogether(scene.Roots.Where(r => r != serverRunner.gameObject));
            Object.FindAnyObjectByType<VrWorldApiHelper>(FindObjectsInactive.Include).OwnerId = "owner";
            var runner = serverRunner.GetComponent<NetworkRunner>();
            Frames(runner.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "wvenue_1" }));
            var room = runner.Spawn((NetworkObject)typeof(ServerRunner).GetField("_roomConfigsPrefab", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic).GetValue(serverRunner)).GetComponent<UsersRoomManager>();

            // Frames of `step` seconds until the backend has the call.
            JsonNode Call(string method, Func<JsonNode, bool> match, float step = 1f / 60)
            {
                for (var i = 0; i < 500; i++)
                {
                    var call = backend.RpcCalls.FirstOrDefault(c => (string)c["method"] == method && match(c["params"]));
                    if (call != null) return call["params"];
                    EngineLoop.Tick(step);
                    Thread.Sleep(10);
                }
                throw new TimeoutException(method);
            }

            // Each client's copy of the object asks the server to add its user; the server gets the sender, as Fusion passes it.
            NetworkRunner Join(string userId)
            {
                var client = new GameObject(userId).AddComponent<NetworkRunner>();
                Frames(client.StartGame(new StartGameArgs { GameMode = GameMode.Client, SessionName = "wvenue_1" }));
                room.RPC_AddPlayer(new UserInWorldInfo { UserId = userId, DisplayName = userId + "-name" }, new RpcInfo { Source = client.LocalPlayer });
                return client;
            }

            var guest = Join("guest");
            Assert.Equal(guest.LocalPlayer, room.ControlAuthority);
            var owner = Join("owner");
            Assert.Equal(owner.LocalPlayer, room.ControlAuthority);
            var join = Call("join_world", p => (string)p["userId"] == "owner");
            Assert.Equal(("owner-name", 2, "wvenue_1"), ((string)join["displayName"], (int)join["ccu"], (string)join["session"]));

            var guestPlayer = guest.LocalPlayer;
            Frames(owner.Shutdown());
            Assert.Equal(guestPlayer, room.ControlAuthority);
            Frames(guest.Shutdown());
            Assert.Equal(PlayerRef.None, room.ControlAuthority);
            Call("quit_world", p => (string)p["userId"] == "guest" && (int)p["ccu"] == 0);
            var emptied = Time.time;

            // The emptied room counts 30 seconds down, then asks to be shut down.
            Assert.DoesNotContain(backend.RpcCalls, c => (string)c["method"] == "shutdown_world");
            Call("shutdown_world", p => (bool)p["success"], step: 1f);
            Assert.True(Time.time - emptied >= 29f);
        }

        // Frames until the task is done, as the program's frame loop runs while it waits.
        static void Frames(Task task)
        {
            for (var i = 0; i < 500 && !task.IsCompleted; i++)
            {
                EngineLoop.Tick();
                Thread.Sleep(10);
            }
            task.GetAwaiter().GetResult();
        }
    }
}
