using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Flicker, pulse and hue-shift settings of a beam. The base values are captured once, on the first enabled frame.
    /// </summary>
    public struct BeamEffectData : IComponentData
    {
        public bool enabled;
        public bool initialized;
        public bool affectIntensity;
        public bool affectColor;
        public float flickerAmplitude;
        public float flickerFrequency;
        public float pulseAmplitude;
        public float pulseFrequency;
        public float hueShiftSpeed;
        public float phaseOffset;
        public float baseIntensityInside;
        public float baseIntensityOutside;
        public float4 baseColorLinear;
    }
}
