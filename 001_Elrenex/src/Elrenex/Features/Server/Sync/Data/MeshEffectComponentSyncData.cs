/*
 * Fixed-size network struct for a mesh effect: an on flag, an effect type name of up to 32
 * characters, a color, an intensity and a 2D scale.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "MeshEffect" layout component.</summary>
    public struct MeshEffectComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public NetworkString<_32> meshEffectType;
        public Color attributeValueColor;
        public float attributeValueIntensity;
        public Vector2 scaleEffect;
    }
}
