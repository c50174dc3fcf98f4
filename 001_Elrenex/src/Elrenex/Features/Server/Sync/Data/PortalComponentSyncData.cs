using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Portal" layout component (box or sphere trigger volume).</summary>
    public struct PortalComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public string portalType;
        public Vector3 centerPosition;
        public Vector3 boxBoundSize;
        public float sphereBoundSize;
    }
}
