using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Camera" layout component (render-texture camera), read from its JSON.</summary>
    public struct CameraComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public Vector3 offsetPosition;
        public Vector3 offsetRotation;
        public float near;
        public float far;
        public float fieldOfView;
    }
}
