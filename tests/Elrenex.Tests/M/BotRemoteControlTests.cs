using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts;
using Elrenex.Core.Player;
using Elrenex.Shared.Utils;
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
            for (var i = 0; i < 250 && !condition(); i++) await Task.Delay(20);
            Assert.True(condition());
        }

        // J110: the bot reports STARTING then READY to its controller, acts on BOT_MOVE and
        // BOT_TELEPORT, and drops a message that is not JSON.
        [Fact]
        public async Task BotReportsItsStatusAndFollowsMoveAndTeleport()
        {
            EngineLoop.Reset();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new WebSocketServer(IPAddress.Loopback, port, false);
            server.AddWebSocketService<ControllerEndpoint>("/");
            server.Start();
            var hostFile = Path.Combine(AppUtils.GetExecutableFolder(), "botServerIp.txt");
            File.WriteAllText(hostFile, $"ws://127.0.0.1:{port}/");
            try
            {
                var bot = new GameObject("bot").AddComponent<BotServerCommunicator>();
                await Until(() => ControllerEndpoint.Received.ToArray() is var r && Array.Exists(r, m => m.Contains("STARTING")));

                var commander = new GameObject("commander").AddComponent<BOTCommander>();
                bot.SetBotCommander(commander);
                await Until(() => Array.Exists(ControllerEndpoint.Received.ToArray(), m => m.Contains("READY")));

                ControllerEndpoint.Current.Push("not json");
                ControllerEndpoint.Current.Push("{\"id\":\"BOT_MOVE\",\"args\":{\"position\":{\"x\":1.0,\"y\":0.0,\"z\":2.0},\"speed\":3.5}}");
                await Until(() => commander.MoveSpeed == 3.5f);
                Assert.Equal(new Vector3(1f, 0f, 2f), commander.TargetPosition);

                ControllerEndpoint.Current.Push("{\"id\":\"BOT_TELEPORT\",\"args\":{\"position\":{\"x\":-4.0,\"y\":1.0,\"z\":0.0}}}");
                await Until(() => commander.TargetPosition == new Vector3(-4f, 1f, 0f));
                Assert.Equal(0f, commander.MoveSpeed);
                UnityEngine.Object.DestroyImmediate(bot.gameObject);
            }
            finally
            {
                File.Delete(hostFile);
                server.Stop();
            }
        }
    }
}
