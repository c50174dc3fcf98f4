// Stand-in for Fusion's RpcChannel.
namespace Fusion
{
    public enum RpcChannel
    {
        Reliable,
        Unreliable
    }
}
