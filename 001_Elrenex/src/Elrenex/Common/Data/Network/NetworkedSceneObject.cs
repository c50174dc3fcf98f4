using Fusion;

namespace Elrenex.Common.Data.Network
{
    /// <summary>What a networked room root syncs about its layout entity: ids, name, resource, tags, grabbable.</summary>
    public struct NetworkedSceneObject : INetworkStruct
    {
        public const int TagCapacity = 16;

        public NetworkString<_64> id;
        public NetworkString<_64> parentId;
        public NetworkString<_64> name;
        public ResourceSceneObject resource;
        public NetworkArray<NetworkString<_32>> tags;
        public bool isGrabbable;

        public NetworkedSceneObject()
        {
            id = default;
            parentId = default;
            name = default;
            resource = default;
            tags = new NetworkArray<NetworkString<_32>>(TagCapacity);
            isGrabbable = false;
        }
    }
}
