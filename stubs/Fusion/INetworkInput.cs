// Stand-in for Fusion's INetworkInput: a marker for input structs.
namespace Fusion
{
    public interface INetworkInput : INetworkStruct { }
}
