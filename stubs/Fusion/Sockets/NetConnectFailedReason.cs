// Stand-in for Fusion.Sockets' NetConnectFailedReason.
namespace Fusion.Sockets
{
    public enum NetConnectFailedReason
    {
        Timeout = 1,
        ServerFull,
        ServerRefused
    }
}
