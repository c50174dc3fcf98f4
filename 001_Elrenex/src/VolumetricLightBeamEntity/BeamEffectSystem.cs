/*
 * Drives time-based pulse, flicker and hue-cycling effects on light beams each simulation frame,
 * after BeamRaycastOcclusionSystem. For each entity with BeamEffectData, BeamPhotometry and
 * BeamDirtyState, it copies the photometry values once as a base. It then rewrites intensity
 * and/or colour from that base and the world's elapsed time, not from the previous frame's output.
 * When a written value differs from the stored one, it raises the beam's dirty flags.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamRaycastOcclusionSystem))]
    public partial struct BeamEffectSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Absolute elapsed time makes each output a pure function of time and base values, so
            // uneven frame timing causes no drift.
            float time = (float)state.WorldUnmanaged.Time.ElapsedTime;

            foreach (var (effect, photometry, dirty) in SystemAPI.Query<
                RefRW<BeamEffectData>,
                RefRW<BeamPhotometry>,
                RefRW<BeamDirtyState>>())
            {
                // フェードアウト中も、出力色は時間変化させない。
                if (!effect.ValueRO.enabled)
                    continue;

                // dtでアキュムレートしない。
                // time ベースの sin のみで変化量を作る。
                // これにより、フェードアウト中にエフェクトを切っても
                // 減衰した明るさがリセットされずに残る。
                if (!effect.ValueRO.initialized)
                {
                    // Runs only on the first enabled update. From then on, output is computed from
                    // this snapshot and is never fed back into it.
                    effect.ValueRW.baseIntensityInside = photometry.ValueRO.intensityInside;
                    effect.ValueRW.baseIntensityOutside = photometry.ValueRO.intensityOutside;
                    effect.ValueRW.baseColorLinear = photometry.ValueRO.colorFlatLinear;
                    effect.ValueRW.initialized = true;
                }

                // phaseOffset shifts this beam's cycle so beams with equal settings are out of
                // step.
                float localTime = time + effect.ValueRO.phaseOffset;

                // Frequency is clamped to be non-negative and amplitude to 0..1, so pulse stays
                // within 1±a. For example, a=0.3 gives 0.7..1.3.
                float pulse =
                    1.0f +
                    math.sin(localTime * math.max(0.0f, effect.ValueRO.pulseFrequency))
                    * math.saturate(effect.ValueRO.pulseAmplitude);

                // The inner sine at 1.73 rad/s wobbles the phase by up to ±0.5 rad, so the flicker
                // is less regular than a plain sine.
                float flicker =
                    1.0f +
                    math.sin(
                        localTime * math.max(0.0f, effect.ValueRO.flickerFrequency) +
                        math.sin(localTime * 1.73f) * 0.5f
                    )
                    * math.saturate(effect.ValueRO.flickerAmplitude);

                // For example, pulse 1.3 times flicker 0.8 gives 1.04.
                float aliveMultiplier = math.max(0.0f, pulse * flicker);

                bool changed = false;

                if (effect.ValueRO.affectIntensity)
                {
                    float intensityInside =
                        effect.ValueRO.baseIntensityInside * aliveMultiplier;

                    float intensityOutside =
                        effect.ValueRO.baseIntensityOutside * aliveMultiplier;

                    // The exact comparison skips dirtying when the result is unchanged, for
                    // example when both amplitudes are zero.
                    if (!math.all(
                        new float2(photometry.ValueRO.intensityInside, photometry.ValueRO.intensityOutside)
                        ==
                        new float2(intensityInside, intensityOutside)))
                    {
                        photometry.ValueRW.intensityInside = intensityInside;
                        photometry.ValueRW.intensityOutside = intensityOutside;
                        changed = true;
                    }
                }

                if (effect.ValueRO.affectColor)
                {
                    // frac wraps hue into [0,1). At a speed of 0.5, one full colour cycle takes 2
                    // seconds.
                    float hue =
                        math.frac(localTime * math.max(0.0f, effect.ValueRO.hueShiftSpeed));

                    float3 hueRgb = HsvToRgb(new float3(hue, 1.0f, 1.0f));

                    float4 baseColor = effect.ValueRO.baseColorLinear;

                    // Rec. 709 luma weights keep the base colour's brightness while its hue is
                    // replaced. The 0.05 floor stops a black base from giving black output.
                    float luminance =
                        math.dot(baseColor.xyz, new float3(0.2126f, 0.7152f, 0.0722f));

                    float3 outRgb =
                        hueRgb * math.max(0.05f, luminance);

                    float4 outColor =
                        new float4(outRgb, baseColor.w);

                    if (!math.all(photometry.ValueRO.colorFlatLinear == outColor))
                    {
                        photometry.ValueRW.colorFlatLinear = outColor;
                        changed = true;
                    }
                }

                // All three flags are set together, even when only intensity or only colour
                // changed.
                if (changed)
                {
                    dirty.ValueRW.flags |= BeamDirtyFlags.Intensity;
                    dirty.ValueRW.flags |= BeamDirtyFlags.Color;
                    dirty.ValueRW.flags |= BeamDirtyFlags.GpuPayload;
                }
            }
        }

        private static float3 HsvToRgb(float3 c)
        {
            // K offsets hue by 0, 2/3 and 1/3 per channel. For hue 0, p=(3,1,1) and saturate(p-1)
            // gives pure red (1,0,0).
            float4 K = new float4(1.0f, 2.0f / 3.0f, 1.0f / 3.0f, 3.0f);

            float3 p = math.abs(math.frac(c.xxx + K.xyz) * 6.0f - K.www);

            return c.z * math.lerp(
                K.xxx,
                math.saturate(p - K.xxx),
                c.y
            );
        }
    }
}
