// Stand-in for Fusion's NetDisconnectReason.
namespace Fusion
{
    public enum NetDisconnectReason
    {
        Unknown,
        Requested,
        Timeout,
        ByRemote,
        SendWindowFull,
        ConnectionRefused
    }
}
