using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Movement" layout component: a path to follow, or a shape to wander inside.</summary>
    public struct MovementComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public int movementType;
        public NetworkArray<Vector3> path;
        public int smoothPath;
        public float speed;
        public float timeWait;
        public bool isLoopForever;
        public int loopCount;
        public bool isChangeDirectionOnImpact;
        public Vector3 shapeCenter;
        public Vector3 shapeScale;
        public Vector3 rotation;
    }
}
