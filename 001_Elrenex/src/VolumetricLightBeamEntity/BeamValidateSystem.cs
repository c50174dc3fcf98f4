/*
 * Clamps authored beam settings in place each update so that later systems such as
 * BeamDerivedSystem read values in usable ranges. These cover a positive spot angle, ordered
 * falloff distances, a unit skew direction, unit-range blends and intensities, ordered LOD
 * distances and update intervals of at least one.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct BeamValidateSystem : ISystem
    {
        const float MinSpotAngleDeg = 0.01f;

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (cone, attenuation, noise, lodPolicy) in SystemAPI
                                                                  .Query<RefRW<BeamCone>, RefRW<BeamAttenuationData>, RefRW<BeamNoiseData>, RefRW<BeamLodPolicy>>())
            {
                // Keeps the angle strictly between 0 and 180 degrees, so 0 becomes 0.01 and 200
                // becomes 179.
                cone.ValueRW.spotAngleDeg = math.clamp(cone.ValueRW.spotAngleDeg, MinSpotAngleDeg, 179f);
                cone.ValueRW.fallOffStart = math.max(0f, cone.ValueRW.fallOffStart);
                // Runs after fallOffStart is clamped, so end exceeds start by at least 0.001; with
                // start 2 and end 1, end becomes 2.001.
                cone.ValueRW.fallOffEnd = math.max(cone.ValueRW.fallOffStart + 0.001f, cone.ValueRW.fallOffEnd);
                cone.ValueRW.coneRadiusStart = math.max(0f, cone.ValueRW.coneRadiusStart);
                // A zero-length vector falls back to +Z instead of producing NaN.
                cone.ValueRW.skewingForward = math.normalizesafe(cone.ValueRW.skewingForward, new float3(0f, 0f, 1f));

                attenuation.ValueRW.attenuationBlend = math.clamp(attenuation.ValueRW.attenuationBlend, 0f, 1f);
                attenuation.ValueRW.fresnelPow = math.max(0.001f, attenuation.ValueRW.fresnelPow);
                attenuation.ValueRW.depthBlendDistance = math.max(0f, attenuation.ValueRW.depthBlendDistance);

                noise.ValueRW.noiseIntensity = math.clamp(noise.ValueRW.noiseIntensity, 0f, 1f);
                noise.ValueRW.noiseScaleLocal = math.max(0.0001f, noise.ValueRW.noiseScaleLocal);

                lodPolicy.ValueRW.nearUpdateInterval = math.max(1, lodPolicy.ValueRW.nearUpdateInterval);
                lodPolicy.ValueRW.midUpdateInterval = math.max(1, lodPolicy.ValueRW.midUpdateInterval);
                lodPolicy.ValueRW.farUpdateInterval = math.max(1, lodPolicy.ValueRW.farUpdateInterval);
                lodPolicy.ValueRW.nearDistance = math.max(0f, lodPolicy.ValueRW.nearDistance);
                // Chained after nearDistance so the thresholds come out non-decreasing; near 10,
                // mid 5, far 3 becomes 10, 10, 10.
                lodPolicy.ValueRW.midDistance = math.max(lodPolicy.ValueRW.nearDistance, lodPolicy.ValueRW.midDistance);
                lodPolicy.ValueRW.farDistance = math.max(lodPolicy.ValueRW.midDistance, lodPolicy.ValueRW.farDistance);
            }
        }
    }
}
