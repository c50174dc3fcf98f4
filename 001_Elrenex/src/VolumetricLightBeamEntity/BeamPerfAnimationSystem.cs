/*
 * Animates light beam entities on the CPU, querying only those without BeamGpuAnimationData. Each
 * entity updates on its own staggered frame, then a triangle wave drives cone angle and falloff on
 * a slower shape tick. A sine pulse and a triangle-wave Y scale set intensity, and time sets hue.
 * Yaw plus a pitch wobble build the LocalToWorld matrix. Dirty flags are ORed in so later readers
 * know what changed, with Cone added only on shape ticks.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    // Executa DEPOIS do BeamLodSystem
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamLodSystem))]
    public partial struct BeamPerfAnimationSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            float t = (float)state.WorldUnmanaged.Time.ElapsedTime;
            int frame = UnityEngine.Time.frameCount;

            foreach (var (anim, cone, photom, l2w, dirty) in
                SystemAPI.Query<
                    RefRO<BeamPerfAnim>,
                    RefRW<BeamCone>,
                    RefRW<BeamPhotometry>,
                    RefRW<LocalToWorld>,
                    RefRW<BeamDirtyState>>()
                    .WithNone<BeamGpuAnimationData>())
            {
                // Escalonamento: cada entidade atualiza em frame diferente (stagger)
                int interval = math.max(1, anim.ValueRO.updateEveryNFrames);
                // Example: interval 3 and staggerOffset 1 update on frames 2, 5, 8 and so on.
                if ((frame + anim.ValueRO.staggerOffset) % interval != 0)
                    continue;

                float time     = t + anim.ValueRO.phase;
                // Both checks must pass, so interval 2 and shape interval 3 change the shape only
                // every 6 frames.
                bool  shapeTick = (frame + anim.ValueRO.staggerOffset) % math.max(1, anim.ValueRO.shapeUpdateEveryNFrames) == 0;

                // ── Janela 1: forma do cone / emissão (throttled) ──
                if (shapeTick)
                {
                    float shapeT     = math.frac(time * anim.ValueRO.shapeSpeed);
                    // This folds the sawtooth into a triangle: frac 0.25 gives 0.5, 0.5 gives 1,
                    // 0.75 gives 0.5.
                    shapeT           = 1f - math.abs(shapeT * 2f - 1f);
                    cone.ValueRW.spotAngleDeg = math.lerp(anim.ValueRO.spotMin, anim.ValueRO.spotMax, shapeT);
                    // Falloff runs from max to min, opposite to the spot angle, so a wider cone
                    // ends sooner.
                    cone.ValueRW.fallOffEnd   = math.lerp(anim.ValueRO.falloffMax, anim.ValueRO.falloffMin, shapeT);
                }

                // ── Pulso de intensidade em tempo real (sem shader) ──
                float pulse = 0.5f + 0.5f * math.sin(time * anim.ValueRO.pulseSpeed);
                float baseIntensity = math.lerp(anim.ValueRO.intensityMin, anim.ValueRO.intensityMax, pulse);

                // The rate is a fixed 0.7, not a per-entity speed, so entities differ here only by
                // phase.
                float beamScaleT = math.frac(time * 0.7f);
                beamScaleT       = 1f - math.abs(beamScaleT * 2f - 1f);
                float beamScaleY = math.lerp(anim.ValueRO.scaleYMin, anim.ValueRO.scaleYMax, beamScaleT);
                // The mesh keeps at least minVisualYScale, while the intensity below uses the raw
                // scale clamped to [0,1], so a collapsed beam fades to zero yet stays drawable.
                float effectiveVisualScaleY = math.max(anim.ValueRO.minVisualYScale, beamScaleY);

                photom.ValueRW.intensityOutside = baseIntensity * math.saturate(beamScaleY);
                photom.ValueRW.intensityInside  = photom.ValueRW.intensityOutside;

                // Cor (HSV rainbow derivado do hue base e tempo)
                float3 rgb = HsvToRgb(new float3(math.frac(anim.ValueRO.baseHue + t * anim.ValueRO.colorSpeed), 1f, 1f));
                // Hue uses raw t, not the phased time, so only baseHue sets entities apart in
                // colour.
                photom.ValueRW.colorFlatLinear = new float4(rgb, 1f);

                // Rotação Y + inclinação X
                float yawRad = math.radians(time * anim.ValueRO.rotSpeedDeg);
                float beamRotShimmer = math.sin(time * 0.7f) * anim.ValueRO.maxPitchOffsetDeg;
                // Pitch is -90 degrees plus up to ±maxPitchOffsetDeg, at the same 0.7 rate as the
                // scale.
                quaternion inc = quaternion.EulerXYZ(math.radians(-90f + beamRotShimmer), yawRad, 0f);

                float4x4 matrix = float4x4.TRS(anim.ValueRO.basePosition, inc,
                    new float3(1f, effectiveVisualScaleY, 1f));
                l2w.ValueRW.Value = matrix;

                dirty.ValueRW.flags |= BeamDirtyFlags.Intensity | BeamDirtyFlags.Color | BeamDirtyFlags.GpuPayload;
                if (shapeTick)
                    dirty.ValueRW.flags |= BeamDirtyFlags.Cone;
            }
        }

        /// <summary>
        /// Converte HSV (h, s, v em [0..1]) para RGB.
        /// </summary>
        private static float3 HsvToRgb(float3 c)
        {
            float4 K = new float4(1f, 2f/3f, 1f/3f, 3f);
            // For h=0, p is (3,1,1), and p minus 1 clamped gives pure red (1,0,0).
            float3 p = math.abs(math.frac(c.xxx + K.xyz) * 6f - K.www);
            return c.z * math.lerp(K.xxx, math.saturate(p - K.xxx), c.y);
        }
    }
}
