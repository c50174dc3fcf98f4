// Stand-in for Fusion XR Shared's HandCommand: the pose command a hand representation shows.
namespace Fusion.XR.Shared.Rig
{
    public struct HandCommand : INetworkStruct
    {
    }
}
