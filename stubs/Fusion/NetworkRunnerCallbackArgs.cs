// Stand-in for Fusion's NetworkRunnerCallbackArgs: holds the connect-request type.
namespace Fusion
{
    public static class NetworkRunnerCallbackArgs
    {
        public class ConnectRequest
        {
            public Sockets.NetAddress RemoteAddress;

            public void Accept() { }

            public void Refuse() { }

            public void Waiting() { }
        }
    }
}
