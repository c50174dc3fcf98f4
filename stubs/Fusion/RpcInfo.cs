// Stand-in for Fusion's RpcInfo: who sent an RPC (in one process: the caller's runner).
namespace Fusion
{
    public struct RpcInfo
    {
        public PlayerRef Source;
        public Tick Tick;
        public bool IsInvokeLocal;
    }
}
