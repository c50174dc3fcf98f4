using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of an "Animation" layout component.</summary>
    public struct AnimationComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public NetworkArray<AnimationSyncData> animationClips;
    }
}
