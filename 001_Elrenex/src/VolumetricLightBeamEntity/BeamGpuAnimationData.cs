using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Parameters for the compute-shader animation of perf beams (the GPU twin of BeamPerfAnim). enabled is 1 or 0.
    /// </summary>
    public struct BeamGpuAnimationData : IComponentData
    {
        public float enabled;
        public float phase;
        public float rotSpeedDeg;
        public float colorSpeed;
        public float pulseSpeed;
        public float baseHue;
        public float spotMin;
        public float spotMax;
        public float falloffMin;
        public float falloffMax;
        public float intensityMin;
        public float intensityMax;
        public float scaleYMin;
        public float scaleYMax;
        public float minVisualYScale;
        public float maxPitchOffsetDeg;
        public float3 basePosition;
    }
}
