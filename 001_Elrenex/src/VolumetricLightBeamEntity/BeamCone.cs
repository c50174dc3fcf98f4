using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Cone shape of a beam: the slice of BuilderGroupLightTemplateData from spotAngleFromAttachedLight to skewingForward.
    /// </summary>
    public struct BeamCone : IComponentData
    {
        public bool spotAngleFromAttachedLight;
        public float spotAngleDeg;
        public float coneRadiusStart;
        public float fallOffStart;
        public float fallOffEnd;
        public float cameraClippingDistance;
        public float2 tiltFactor;
        public float3 skewingForward;
    }
}
