using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>One clip of an "Animation" layout component.</summary>
    [System.Serializable]
    public struct AnimationSyncData : INetworkStruct
    {
        public NetworkString<_32> name;
        public bool isDefault;
        public bool isLoop;
        public float speed;
    }
}
