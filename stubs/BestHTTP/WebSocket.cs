// Stand-in for BestHTTP's WebSocket: hands on to System.Net.WebSockets.ClientWebSocket; as in BestHTTP, callbacks come
// back later, on the main thread (the engine's frame loop).
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
    public class WebSocket
    {
        private readonly Uri _uri;
        private ClientWebSocket _client;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        public Action<WebSocket> OnOpen;
        public Action<WebSocket, string> OnMessage;
        public Action<WebSocket, string> OnError;
        public Action<WebSocket, ushort, string> OnClosed;

        public WebSocket(Uri uri)
        {
            _uri = uri;
            InternalRequest = new HTTPRequest(uri);
        }

        public HTTPRequest InternalRequest { get; }
        public bool IsOpen => _client != null && _client.State == WebSocketState.Open;

        public void Open()
        {
            _client = new ClientWebSocket();
            foreach (var header in InternalRequest.Headers)
                _client.Options.SetRequestHeader(header.Key, header.Value);
            _ = RunAsync(_client);
        }

        public void Send(string message)
        {
            if (!IsOpen) return;
            var bytes = Encoding.UTF8.GetBytes(message);
            _ = SendAsync(bytes);
        }

        public void Close()
        {
            if (_client == null || _client.State != WebSocketState.Open) return;
            _ = _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
        }

        private async Task SendAsync(byte[] bytes)
        {
            await _sendLock.WaitAsync();
            try { await _client.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception e) { Post(() => OnError?.Invoke(this, e.Message)); }
            finally { _sendLock.Release(); }
        }

        private async Task RunAsync(ClientWebSocket client)
        {
            try
            {
                await client.ConnectAsync(_uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                Post(() => OnError?.Invoke(this, e.Message));
                return;
            }

            Post(() => OnOpen?.Invoke(this));
            var buffer = new byte[8192];
            using var message = new MemoryStream();
            try
            {
                while (client.State == WebSocketState.Open || client.State == WebSocketState.CloseSent)
                {
                    var result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        var code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                        var reason = result.CloseStatusDescription;
                        if (client.State == WebSocketState.CloseReceived)
                            await client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        Post(() => OnClosed?.Invoke(this, code, reason));
                        return;
                    }

                    // Binary frames are decoded as UTF-8 and raised through OnMessage as well.
                    // BestHTTP raises binary messages through a separate OnBinary callback, which
                    // this stub lacks.
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    message.SetLength(0);
                    Post(() => OnMessage?.Invoke(this, text));
                }
            }
            catch (Exception e)
            {
                Post(() => OnError?.Invoke(this, e.Message));
            }
        }

        private static void Post(Action action) => UnityEngine.UnitySynchronizationContext.Instance.Post(_ => action(), null);
    }
}
