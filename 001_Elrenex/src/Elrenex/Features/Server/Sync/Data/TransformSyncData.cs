using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Position, rotation (euler angles) and scale of a "Transform" layout component, read from its JSON.</summary>
    public struct TransformSyncData : INetworkStruct
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
    }
}
