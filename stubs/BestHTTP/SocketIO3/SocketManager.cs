// Stand-in for BestHTTP's Socket.IO SocketManager: one connection handed on to the SocketIOClient package.
using System;
using System.Collections.Generic;
using BestHTTP.SocketIO3.Transports;

namespace BestHTTP.SocketIO3
{
    public class SocketManager
    {
        private readonly Uri _uri;
        private readonly SocketOptions _options;
        private readonly SocketIOClient.SocketIO _client;

        public SocketManager(Uri uri, SocketOptions options)
        {
            _uri = uri;
            _options = options ?? new SocketOptions();
            // Only Timeout and ConnectWith are carried over. BestHTTP's other SocketOptions, such
            // as the reconnection settings, have no effect here.
            _client = new SocketIOClient.SocketIO(uri, new SocketIOClient.SocketIOOptions
            {
                ConnectionTimeout = _options.Timeout,
                Transport = _options.ConnectWith == TransportTypes.WebSocket
                    ? SocketIOClient.Transport.TransportProtocol.WebSocket
                    : SocketIOClient.Transport.TransportProtocol.Polling,
            });
            Socket = new Socket(_client);
        }

        public Socket Socket { get; }

        public void Open()
        {
            var request = new HTTPRequest(_uri);
            _options.HTTPRequestCustomizationCallback?.Invoke(this, request);
            _client.Options.ExtraHeaders = new Dictionary<string, string>(request.Headers);
            _ = _client.ConnectAsync();
        }

        public void Close() => _ = _client.DisconnectAsync();
    }
}
