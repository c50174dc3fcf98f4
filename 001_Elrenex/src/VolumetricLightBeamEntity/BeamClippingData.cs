using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// The plane is (normal, distance) in world space.
    /// </summary>
    public struct BeamClippingData : IComponentData
    {
        public bool enableAdditionalClippingPlane;
        public float4 additionalClippingPlaneWs;
    }
}
