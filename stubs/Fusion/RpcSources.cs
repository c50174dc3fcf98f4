// Stand-in for Fusion's RpcSources: who may call an RPC.
namespace Fusion
{
    [System.Flags]
    public enum RpcSources
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = 7
    }
}
