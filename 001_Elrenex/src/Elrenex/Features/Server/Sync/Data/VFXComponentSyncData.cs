using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "VFX" layout component: the particle prefab and its offset.</summary>
    public struct VFXComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public Vector3 positionOffset;
        public Elrenex.Common.Data.Network.ResourceSceneObject resource;
    }
}
