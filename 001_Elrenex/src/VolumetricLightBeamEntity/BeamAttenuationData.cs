using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Falloff along the beam: the attenuation curve and its blend, and the soft-edge terms.
    /// </summary>
    public struct BeamAttenuationData : IComponentData
    {
        public BeamAttenuation attenuation;
        public float attenuationBlend;
        public float fresnelPow;
        public float glareFrontal;
        public float glareBehind;
        public float depthBlendDistance;
    }
}
