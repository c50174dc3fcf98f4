using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "LightProperty" layout component, read from its JSON.</summary>
    public struct LightComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public NetworkString<_16> lightType;
        public float intensity;
        public Color color;
        public float range;
        public float falloff;
        public float spotAngle;
    }
}
