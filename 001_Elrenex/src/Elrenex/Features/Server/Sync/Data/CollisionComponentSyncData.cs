using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Collision" layout component, read from its JSON.</summary>
    public struct CollisionComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public bool isTrigger;
        public bool isGravity;
    }
}
