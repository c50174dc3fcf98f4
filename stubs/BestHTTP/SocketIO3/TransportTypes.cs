// Stand-in for BestHTTP's Socket.IO TransportTypes.
namespace BestHTTP.SocketIO3.Transports
{
    public enum TransportTypes { Polling, WebSocket }
}
