using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "StreamObject" layout component: where the texture shown on the mesh comes from.</summary>
    public struct StreamObjectComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public NetworkString<_32> sourceType;
        public NetworkString<_32> sourceId;
    }
}
