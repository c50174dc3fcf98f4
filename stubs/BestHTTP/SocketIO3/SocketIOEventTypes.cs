// Stand-in for BestHTTP's Socket.IO SocketIOEventTypes: the built-in events.
namespace BestHTTP.SocketIO3.Events
{
    public enum SocketIOEventTypes { Unknown = -1, Connect = 0, Disconnect = 1, Event = 2, Ack = 3, ConnectError = 4 }
}
