// Stand-in for BestHTTP's Socket.IO SocketOptions: transport, timeout and the request customizer.
using System;
using BestHTTP.SocketIO3.Transports;

namespace BestHTTP.SocketIO3
{
    public class SocketOptions
    {
        public TransportTypes ConnectWith { get; set; } = TransportTypes.WebSocket;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
        public Action<SocketManager, HTTPRequest> HTTPRequestCustomizationCallback { get; set; }
    }
}
