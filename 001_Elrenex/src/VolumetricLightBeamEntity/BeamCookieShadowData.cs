/*
 * Component holding a beam's cookie switch, cookie tiling and strength, and a shadow factor.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    public struct BeamCookieShadowData : IComponentData
    {
        public bool enableCookie;
        public float cookieTiling;
        public float cookieStrength;
        public float shadowFactor;
    }
}
