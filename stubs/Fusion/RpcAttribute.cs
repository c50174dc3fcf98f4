// Stand-in for Fusion's [Rpc]: in one process an RPC method simply runs where it is called.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class RpcAttribute : System.Attribute
    {
        public RpcSources Sources { get; }
        public RpcTargets Targets { get; }
        public bool InvokeLocal { get; set; } = true;
        public bool TickAligned { get; set; } = true;
        public RpcChannel Channel { get; set; }
        public RpcHostMode HostMode { get; set; }

        public RpcAttribute() : this(RpcSources.All, RpcTargets.All) { }

        public RpcAttribute(RpcSources sources, RpcTargets targets)
        {
            Sources = sources;
            Targets = targets;
        }
    }
}
