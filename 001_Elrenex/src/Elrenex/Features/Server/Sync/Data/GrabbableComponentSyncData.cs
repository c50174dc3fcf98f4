using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Grabbable" layout component, read from its JSON.</summary>
    public struct GrabbableComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public float weight;
    }
}
