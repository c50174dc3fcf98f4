using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>One sound resource of a "Sound" layout component.</summary>
    public struct SoundObjectData : INetworkStruct
    {
        public NetworkString<_32> name;
        public Elrenex.Common.Data.Network.ResourceSceneObject resource;
        public bool isDefault;
        public bool isLooping;
    }
}
