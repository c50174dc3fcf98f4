// Stand-in for Fusion's RpcHostMode.
namespace Fusion
{
    public enum RpcHostMode
    {
        SourceIsServer,
        SourceIsHostPlayer
    }
}
