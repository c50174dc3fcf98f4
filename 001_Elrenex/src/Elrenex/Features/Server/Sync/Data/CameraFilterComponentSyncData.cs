using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "CameraFilter" layout component (local volume), read from its JSON.</summary>
    public struct CameraFilterComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public float threshold;
        public float intensity;
        public float postExposure;
        public float contrast;
        public Color filterColor;
        public float hueShift;
        public float saturation;
    }
}
