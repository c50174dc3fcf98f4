// Stand-in for the platform's backend: the Socket.IO server (Engine.IO v4 over a WebSocket) the client's Socket.IO connects to.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Elrenex.Backend
{
    public sealed partial class BackendServer
    {
        private readonly ConcurrentDictionary<WebSocket, (string UserId, string Namespace)> _socketIo = new ConcurrentDictionary<WebSocket, (string, string)>();

        /// <summary>
        /// Socket.IO's endpoint (/socket.io/?EIO=4&amp;transport=websocket); a WebSocket request to /ws with the EIO
        /// query is a Socket.IO connection too.
        /// </summary>
        private void MapSocketIo() => _app.Map("/socket.io", HandleSocketIoAsync);

        private static bool IsSocketIo(HttpContext ctx) => ctx.Request.Query.ContainsKey("EIO");

        /// <summary>
        /// The Engine.IO open packet, then each namespace connect ("40/ns,{auth}") is answered with the socket's id,
        /// or refused ("44") without a signed-in user; the server pings ("2") at its ping interval, the client
        /// answers "3"; "41" or "1" close it.
        /// </summary>
        private async Task HandleSocketIoAsync(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest || ctx.Request.Query["transport"] != "websocket")
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            var userId = UserOf(ctx);
            using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
            using var stop = new CancellationTokenSource();
            var sendLock = new SemaphoreSlim(1, 1);
            async Task Send(string packet)
            {
                await sendLock.WaitAsync();
                try { await socket.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, CancellationToken.None); }
                finally { sendLock.Release(); }
            }
            const int pingInterval = 25000;
            await Send("0" + new JsonObject
            {
                ["sid"] = Guid.NewGuid().ToString("N"), ["upgrades"] = new JsonArray(), ["pingInterval"] = pingInterval,
                ["pingTimeout"] = 20000, ["maxPayload"] = 1000000
            }.ToJsonString());
            _ = Task.Run(async () =>
            {
                try
                {
                    while (!stop.IsCancellationRequested)
                    {
                        await Task.Delay(pingInterval, stop.Token);
                        await Send("2");
                    }
                }
                catch (Exception) { } // closed
            });
            var buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    var packet = text.ToString();
                    if (packet == "1" || packet.StartsWith("41")) break;
                    if (!packet.StartsWith("40")) continue;
                    // "40", "40{auth}", "40/ns,", "40/ns,{auth}": the namespace is before the comma.
                    var rest = packet.Substring(2);
                    var ns = rest.StartsWith("/") ? rest.Substring(0, rest.IndexOf(',') < 0 ? rest.Length : rest.IndexOf(',')) : "/";
                    var prefix = ns == "/" ? "" : ns + ",";
                    if (userId == null)
                    {
                        await Send("44" + prefix + new JsonObject { ["message"] = "Unauthorized" }.ToJsonString());
                        continue;
                    }
                    _socketIo[socket] = (userId, ns);
                    await Send("40" + prefix + new JsonObject { ["sid"] = Guid.NewGuid().ToString("N") }.ToJsonString());
                }
                if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                stop.Cancel();
                _socketIo.TryRemove(socket, out _);
            }
        }

        /// <summary>Socket.IO connections that are open now with a connected namespace.</summary>
        public int OpenSocketIoCount(string userId = null) =>
            _socketIo.Count(s => s.Key.State == WebSocketState.Open && (userId == null || s.Value.UserId == userId));
    }
}
