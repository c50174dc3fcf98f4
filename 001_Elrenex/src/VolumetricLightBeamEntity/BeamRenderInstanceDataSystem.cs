/*
 * Each presentation frame, unless the debug render mode is legacy-only, this schedules a
 * Burst-compiled parallel job over beam entities. For each beam whose dirty flags report an
 * intensity, color, cone, visibility or payload change, the job rebuilds its render instance data.
 * It copies transform axes, photometry, cone, attenuation, noise and cookie/shadow values into
 * that component, with no conversion. It then packs the resolved visibility and the color mode
 * into the final vector. Effect visibility is optional per beam, so it is read through a read-only
 * component lookup instead of being a required query component.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Produces <see cref="BeamRenderInstanceData"/> in a format-agnostic neutral layout.
    /// Platform-specific GPU payload conversion is handled by the Runtime adapter layer
    /// (<see cref="BeamGpuPayloadSystem"/>).
    /// </summary>
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    [UpdateBefore(typeof(BeamGpuPayloadSystem))]
    public partial struct BeamRenderInstanceDataSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Returning here schedules nothing, so every beam's render data keeps whatever was
            // last written until the mode changes.
            if (BeamAccumulationDebugRuntime.renderMode == BeamExperimentalRenderMode.LegacyOnly)
                return;

            // Passing true requests a read-only lookup, which lets worker threads of the parallel
            // job read it concurrently.
            var prepareJob = new BeamRenderInstanceDataJob
            {
                effectVisibilityLookup = SystemAPI.GetComponentLookup<BeamEffectVisibilityState>(true),
            };
            // Chaining onto state.Dependency makes the job wait for earlier writers of these
            // components, and makes later systems in the frame wait for this job.
            state.Dependency = prepareJob.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        private partial struct BeamRenderInstanceDataJob : IJobEntity
        {
            [ReadOnly] public ComponentLookup<BeamEffectVisibilityState> effectVisibilityLookup;

            /// <summary>
            /// Only entities with every listed component are processed, and renderData is the only
            /// component written.
            /// </summary>
            private void Execute(
                Entity entity,
                in BeamStaticVariant variant,
                in BeamPhotometry photo,
                in BeamCone cone,
                in BeamAttenuationData attenuation,
                in BeamNoiseData noise,
                in BeamCookieShadowData cookieShadow,
                in LocalToWorld ltw,
                in BeamRuntimeState runtime,
                in BeamDirtyState dirty,
                ref BeamRenderInstanceData renderData)
            {
                // Only these five flags trigger a rebuild; with none of them set, the component is
                // left exactly as last written.
                if ((dirty.flags & (BeamDirtyFlags.Intensity | BeamDirtyFlags.Color | BeamDirtyFlags.Cone |
                                    BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload)) == 0)
                    return;

                // Matrix columns are the world axes scaled by the transform, so normalizing
                // removes scale; a zero-length column, such as from zero scale, falls back to the
                // unit axis instead of producing NaN.
                float3 right = math.normalizesafe(ltw.Value.c0.xyz, new float3(1f, 0f, 0f));
                float3 up = math.normalizesafe(ltw.Value.c1.xyz, new float3(0f, 1f, 0f));
                // The render data is replaced wholesale next, so any field not set in the
                // initializer goes back to default; cookieShadowAndFlags is assigned afterwards
                // because it needs the visibility result.
                float3 forward = math.normalizesafe(ltw.Value.c2.xyz, new float3(0f, 0f, 1f));

                // Neutral data layout: no platform-specific conversion in data assembly.
                // Packed control flags (colorMode) stored in cookieShadowAndFlags.w for neutral consumers.
                renderData = new BeamRenderInstanceData
                {
                    positionWs = ltw.Position,
                    forwardWs = forward,
                    rightWs = right,
                    upWs = up,
                    maxDistance = runtime.maxGeometryDistance,
                    coneAngleRad = runtime.coneAngleRad,
                    coneRadiusStart = cone.coneRadiusStart,
                    coneRadiusEnd = runtime.coneRadiusEnd,

                    colorFlatAndIntensity = new float4(
                        photo.colorFlatLinear.x, photo.colorFlatLinear.y, photo.colorFlatLinear.z,
                        photo.intensityOutside * photo.intensityMultiplier),

                    gradientColor0 = photo.gradientColor0,
                    gradientColor1 = photo.gradientColor1,
                    gradientColor2 = photo.gradientColor2,
                    gradientColor3 = photo.gradientColor3,

                    // Neutral photometry: raw values, no baked factors.
                    // Intensity lerp and object fade factored in separately.
                    photometryAndFade = new float4(
                        photo.intensityInside,
                        photo.intensityOutside,
                        photo.intensityMultiplier,
                        runtime.fadeOutFactor),

                    // Cone + falloff: neutral (platform adapter converts to GPU form)
                    coneAndFalloff = new float4(
                        cone.fallOffStart,
                        cone.fallOffEnd,
                        cone.cameraClippingDistance,
                        cone.spotAngleDeg),

                    // Attenuation + noise
                    attenuationAndNoise = new float4(
                        runtime.attenuationLerpLinearQuad,
                        attenuation.depthBlendDistance,
                        attenuation.fresnelPow,
                        noise.noiseIntensity)
                };

                // Resolve final visibility, taking effect visibility into account when present.
                bool visible;
                if (!effectVisibilityLookup.HasComponent(entity))
                {
                    // Without the effect-visibility component, visibility depends on the runtime
                    // state alone.
                    visible = BeamVisibilityUtility.ResolveFinalVisibility(in runtime);
                }
                else
                {
                    // Safe to index here because HasComponent was checked first; the indexer reads
                    // a copy of the component.
                    var effectVisibility = effectVisibilityLookup[entity];
                    // Later the color mode is cast to byte and then widened to float, so an enum
                    // value of 2 is stored as 2f, and the byte cast keeps only the low eight bits
                    // of any larger value.
                    visible = BeamVisibilityUtility.ResolveFinalVisibility(in runtime, in effectVisibility);
                }

                // Cookie + shadow + packed control flags.
                // z = final visibility (1 visible, 0 hidden); w = color mode.
                renderData.cookieShadowAndFlags = new float4(
                    cookieShadow.cookieStrength,
                    cookieShadow.shadowFactor,
                    visible ? 1f : 0f,
                    (byte)variant.colorMode);
            }
        }
    }
}
