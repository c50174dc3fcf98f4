using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Negative fade distances turn the distance fade off.
    /// </summary>
    public struct BeamFadeAndCulling : IComponentData
    {
        public bool enableFrustumCulling;
        public float fadeOutBegin;
        public float fadeOutEnd;
    }
}
