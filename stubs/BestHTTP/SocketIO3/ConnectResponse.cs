// Stand-in for BestHTTP's Socket.IO ConnectResponse: the session id given on connect.
namespace BestHTTP.SocketIO3
{
    public class ConnectResponse
    {
        public string sid;
    }
}
