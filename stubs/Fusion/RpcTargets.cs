// Stand-in for Fusion's RpcTargets: where an RPC runs.
namespace Fusion
{
    [System.Flags]
    public enum RpcTargets
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = 7
    }
}
