// Stand-in for Fusion's INetworkStruct: a marker for plain networked structs.
namespace Fusion
{
    public interface INetworkStruct { }
}
