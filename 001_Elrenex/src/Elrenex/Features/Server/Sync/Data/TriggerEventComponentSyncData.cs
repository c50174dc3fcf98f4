using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "TriggerEvent" layout component (box or sphere volume and the tags it reacts to).</summary>
    public struct TriggerEventComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public string triggerEventType;
        public Vector3 centerPosition;
        public Vector3 boxBoundSize;
        public float sphereBoundSize;
        public string[] tags;
    }
}
