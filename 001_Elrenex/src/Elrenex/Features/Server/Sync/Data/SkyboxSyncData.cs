using Fusion;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>A skybox material of an environment, named by its resource key.</summary>
    public struct SkyboxSyncData : INetworkStruct
    {
        public NetworkString<_64> key;
    }
}
