using Fusion;

namespace Elrenex.Common.Data.Network
{
    /// <summary>The addressable resource of a networked room object (key, type, version), as it is synced.</summary>
    public struct ResourceSceneObject : INetworkStruct
    {
        public NetworkString<_64> key;
        public NetworkString<_32> type;
        public NetworkString<_32> version;
    }
}
