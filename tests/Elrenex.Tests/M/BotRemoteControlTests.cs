using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts;
using Elrenex.Backend;
using Elrenex.Core.Player;
using Elrenex.Features.Client.Runner;
using Elrenex.Host;
using Elrenex.Shared.Network.Player.Animation;
using Elrenex.Shared.Utils;
using Elrenex.Tests.U;
using Elrenex.Tests.V;
using Fusion;
using Photon.Voice.Unity;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class BotRemoteControlTests
    {
        public sealed class ControllerEndpoint : WebSocketBehavior
        {
            public static readonly ConcurrentQueue<string> Received = new();
            public static ControllerEndpoint Current;

            protected override void OnOpen() => Current = this;
            protected override void OnMessage(MessageEventArgs e) => Received.Enqueue(e.Data);
            public void Push(string json) => Send(json);
        }

        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 250 && !condition(); i++)
            {
                EngineLoop.Tick(0.02f);
                await Task.Delay(20);
            }
            Assert.True(condition());
        }

        // J110: the bot client (`client --bot`) reports STARTING, then READY once the bot the host's server spawned from
        // its bot prefab registers; BOT_MOVE and BOT_TELEPORT move that bot, BOT_SPEAK puts the downloaded sound on the
        // recorder of the bot client's runner, and a message that is not JSON is dropped.
        [Fact]
        public async Task BotReportsItsStatusAndFollowsMoveTeleportAndSpeak()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var controller = new WebSocketServer(IPAddress.Loopback, port, false);
            controller.AddWebSocketService<ControllerEndpoint>("/");
            controller.Start();
            var hostFile = Path.Combine(AppUtils.GetExecutableFolder(), "botServerIp.txt");
            File.WriteAllText(hostFile, $"ws://127.0.0.1:{port}/");
            // A sound the backend serves, for BOT_SPEAK: a short 8 kHz WAV.
            var files = Directory.CreateTempSubdirectory("elrenex-bot-").FullName;
            using (var wav = new BinaryWriter(File.Create(Path.Combine(files, "hello.wav"))))
            {
                wav.Write("RIFF"u8); wav.Write(36 + 800); wav.Write("WAVEfmt "u8); wav.Write(16); wav.Write((short)1); wav.Write((short)1);
                wav.Write(8000); wav.Write(8000); wav.Write((short)1); wav.Write((short)8); wav.Write("data"u8); wav.Write(800); wav.Write(new byte[800]);
            }
            await using var backend = BackendServer.Start(0, null, files);
            try
            {
                using var server = await ServerSession.Start("bot-" + Guid.NewGuid());
                var (_, avatar) = await server.Join(bot: true);
                var bot = avatar.GetComponent<BOTCommander>();
                // The bot client's scene (`client --bot`), in this one process after its bot is spawned: the client's
                // default avatar would be the server copy's too, whose animation controller throws on an Animator (the
                // host's bot prefab has no IK maker for it). Only the communicator wakes: the client's root scope would
                // take the server's.
                var client = ClientScene.Build(new HostSettings { Bot = true });
                var communicator = client.Get(typeof(BotServerCommunicator));
                EngineLoop.ActivateTogether(new List<GameObject> { communicator.gameObject });
                await Until(() => Array.Exists(ControllerEndpoint.Received.ToArray(), m => m.Contains("STARTING")));

                // The stand-in gives the bot client no copy of its bot: that copy's registration (Spawned) is played.
                BotServerCommunicator.Instance.SetBotCommander(bot);
                await Until(() => Array.Exists(ControllerEndpoint.Received.ToArray(), m => m.Contains("READY")));

                var start = avatar.transform.position;
                ControllerEndpoint.Current.Push("not json");
                ControllerEndpoint.Current.Push("{\"id\":\"BOT_MOVE\",\"args\":{\"position\":{\"x\":1.0,\"y\":0.0,\"z\":20.0},\"speed\":3.5}}");
                await Until(() => Vector3.Distance(avatar.transform.position, new Vector3(1f, 0f, 20f)) < Vector3.Distance(start, new Vector3(1f, 0f, 20f)) - 0.5f);

                ControllerEndpoint.Current.Push("{\"id\":\"BOT_TELEPORT\",\"args\":{\"position\":{\"x\":-4.0,\"y\":1.0,\"z\":0.0}}}");
                // Placed there each tick; the KCC still steps once along the last move's direction.
                await Until(() => Vector3.Distance(avatar.transform.position, new Vector3(-4f, 1f, 0f)) < 0.1f);

                // A speed written as a whole number moves the bot too.
                ControllerEndpoint.Current.Push("{\"id\":\"BOT_MOVE\",\"args\":{\"position\":{\"x\":-4.0,\"y\":1.0,\"z\":20.0},\"speed\":3}}");
                await Until(() => Vector3.Distance(avatar.transform.position, new Vector3(-4f, 1f, 20f)) < 19.5f);

                // The bot client's runner, made from its scene's runner prefab as ClientRunner makes it, in the bot's session.
                var runner = UnityEngine.Object.Instantiate(UiFixture.Field<NetworkRunner>(client.Get(typeof(ClientRunner)), "_runnerPrefab"));
                await runner.StartGame(new StartGameArgs { GameMode = GameMode.Client, SessionName = server.Runner.SessionInfo.Name });
                // The stand-in spawns only the server's bot: its copy on the bot client's runner, and that copy's registration, are played.
                var copy = UnityEngine.Object.Instantiate(bot);
                copy.Runner = runner;
                BotServerCommunicator.Instance.SetBotCommander(copy);
                ControllerEndpoint.Current.Push($"{{\"id\":\"BOT_SPEAK\",\"args\":{{\"key\":\"{backend.BaseUrl}/files/hello.wav\"}}}}");
                var recorder = runner.GetComponent<Recorder>();
                await Until(() => recorder.AudioClip != null);
                Assert.Equal(Recorder.InputSourceType.AudioClip, recorder.SourceType);
                Assert.Equal("hello", recorder.AudioClip.name);
                Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
            }
            finally
            {
                File.Delete(hostFile);
                controller.Stop();
            }
        }

        // J110: with the host's default avatar (an Animator) in Resources, the bot the server spawns from its bot prefab
        // gets that Animator from its visual loader; moving, the bot's animation controller sets its speed parameter.
        [Fact]
        public async Task MovingBotSetsItsAvatarsSpeed()
        {
            using var server = await ServerSession.Start("bot-" + Guid.NewGuid());
            ClientScene.Build(new HostSettings());
            var (_, avatar) = await server.Join(bot: true);
            avatar.GetComponent<BOTCommander>().RPC_MoveToPosition(avatar.transform.position + Vector3.forward * 20f, 3f);
            for (var i = 0; i < 10; i++) EngineLoop.Tick(1f / 60);
            Assert.True(avatar.GetComponent<NetPlayerAnimController>()._playerAnim.GetFloat("Speed") > 1f);
        }
    }
}
