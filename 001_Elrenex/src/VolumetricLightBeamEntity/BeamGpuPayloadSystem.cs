/*
 * Packs each beam entity's photometry, cone, attenuation, noise, clipping, occlusion,
 * cookie/shadow and stage-light effect data into a BeamGpuPayload made entirely of float4 fields,
 * during the presentation group and only while legacy mesh rendering is in use. OnUpdate builds
 * read-only component lookups, reads the benchmark switch once, and schedules the job in parallel
 * over entities that have every component in Execute's signature. The job rewrites a payload only
 * when its dirty flags include GpuPayload, and it leaves dirty.flags unchanged.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace VolumetricLightBeamEntity
{
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    public partial struct BeamGpuPayloadSystem : ISystem
    {
        [BurstCompile]
        private partial struct BeamGpuPayloadJob : IJobEntity
        {
            /// <summary>
            /// Data outside Execute's signature is fetched through these read-only lookups.
            /// Variant, clipping, occlusion and cookie/shadow are required, while occlusion
            /// runtime, shape and stage-light effect data fall back to defaults when absent.
            /// </summary>
            [ReadOnly] public ComponentLookup<BeamStaticVariant> variantLookup;
            [ReadOnly] public ComponentLookup<BeamClippingData> clippingLookup;
            [ReadOnly] public ComponentLookup<BeamOcclusionData> occlusionLookup;
            [ReadOnly] public ComponentLookup<BeamOcclusionRuntimeData> occlusionRuntimeLookup;
            [ReadOnly] public ComponentLookup<BeamCookieShadowData> cookieShadowLookup;
            [ReadOnly] public ComponentLookup<BeamShapeRuntime> shapeLookup;
            [ReadOnly] public ComponentLookup<BeamStageLightGpuEffectData> stageLightGpuEffectLookup;
            /// <summary>
            /// Read once per update, so every entity in a run gets the same choice; when true,
            /// fresnel, depth blend, noise, clipping, occlusion, cookie and shadow values are
            /// replaced by fixed ones.
            /// </summary>
            public bool disableExpensiveFeatures;

            private void Execute(
                Entity entity,
                in BeamPhotometry photo,
                in BeamCone cone,
                in BeamAttenuationData attenuation,
                in BeamNoiseData noise,
                in LocalToWorld ltw,
                in BeamRuntimeState runtime,
                ref BeamGpuPayload payload,
                ref BeamDirtyState dirty)
            {
                // Without the GpuPayload bit the payload keeps whatever it held from an earlier
                // run.
                if ((dirty.flags & BeamDirtyFlags.GpuPayload) == 0)
                {
                    return;
                }

                // Leaving early when a required component is missing means the payload is never
                // half-written from partial data.
                if (!variantLookup.HasComponent(entity) || !clippingLookup.HasComponent(entity) || !occlusionLookup.HasComponent(entity) || !cookieShadowLookup.HasComponent(entity))
                {
                    return;
                }

                var variant = variantLookup[entity];
                var clipping = clippingLookup[entity];
                var occlusion = occlusionLookup[entity];
                // A default struct has hasPlane false, so a missing runtime component yields a
                // zero occlusion plane below.
                var occlusionRuntime = occlusionRuntimeLookup.HasComponent(entity) ? occlusionRuntimeLookup[entity] : default;
                var cookieShadow = cookieShadowLookup[entity];
                // The payload stores only floats, so the shape enum is cast, with 0 standing in
                // when no shape component exists.
                float shapeTypeValue = shapeLookup.HasComponent(entity) ? (float)shapeLookup[entity].shapeType : 0f;
                // With the benchmark switch on, the fresnel exponent becomes 1 while depth blend,
                // noise intensity and noise mode become 0.
                float fresnelForPayload = disableExpensiveFeatures ? 1f : attenuation.fresnelPow;
                float depthBlendForPayload = disableExpensiveFeatures ? 0f : attenuation.depthBlendDistance;
                float noiseIntensityForPayload = disableExpensiveFeatures ? 0f : noise.noiseIntensity;
                float noiseModeForPayload = disableExpensiveFeatures ? 0f : (float)noise.noiseMode;

                // The alpha channel is intensityOutside scaled by the multiplier, e.g. 2 × 1.5 =
                // 3; the raw inside and outside values also go unscaled into modeAndFlags.
                float useColorByInside = photo.intensityOutside * photo.intensityMultiplier;
                payload.colorAndIntensity = new float4(photo.colorFlatLinear.x, photo.colorFlatLinear.y, photo.colorFlatLinear.z, useColorByInside);
                payload.gradientColor0 = photo.gradientColor0;
                payload.gradientColor1 = photo.gradientColor1;
                payload.gradientColor2 = photo.gradientColor2;
                payload.gradientColor3 = photo.gradientColor3;

                // Layout: x and y hold the cone slope cosine and sine, z the start radius from the
                // cone, w the end radius computed at runtime.
                payload.coneData0 = new float4(runtime.coneSlopeCosSin.x, runtime.coneSlopeCosSin.y, cone.coneRadiusStart, runtime.coneRadiusEnd);
                payload.coneData1 = new float4(cone.fallOffStart, cone.fallOffEnd, runtime.maxGeometryDistance, cone.cameraClippingDistance);
                payload.attenuationAndNoise = new float4(runtime.attenuationLerpLinearQuad, fresnelForPayload, depthBlendForPayload, noiseIntensityForPayload);
                payload.noiseVelocityAndScale = new float4(noise.noiseVelocityLocal.x, noise.noiseVelocityLocal.y, noise.noiseVelocityLocal.z, noise.noiseScaleLocal);
                payload.modeAndFlags = new float4((float)variant.colorMode, noiseModeForPayload, photo.intensityInside, photo.intensityOutside);
                payload.misc = new float4(attenuation.glareFrontal, attenuation.glareBehind, runtime.coneApexOffsetZ, runtime.fadeOutFactor);
                // The cap flag becomes 1 or 0 and the side count is passed as a float.
                payload.tiltAndCap = new float4(cone.tiltFactor.x, cone.tiltFactor.y, variant.geomCap ? 1f : 0f, variant.geomSides);
                // A zero-length skew falls back to +Z, so (0,0,0) gives (0,0,1), while (0,3,4)
                // gives (0,0.6,0.8).
                var normalizedSkewForward = math.normalizesafe(cone.skewingForward, new float3(0f, 0f, 1f));
                payload.skewingForwardWs = new float4(normalizedSkewForward, 0f);
                // A zero plane is written both when the benchmark switch is on and when the extra
                // clipping plane is turned off.
                payload.clippingPlaneWs = disableExpensiveFeatures
                    ? float4.zero
                    : clipping.enableAdditionalClippingPlane ? clipping.additionalClippingPlaneWs : float4.zero;
                // The plane is used only if occlusion is enabled and runtime data reports a plane;
                // otherwise zero.
                payload.occlusionPlaneWs = disableExpensiveFeatures
                    ? float4.zero
                    : (occlusion.enabled && occlusionRuntime.hasPlane ? occlusionRuntime.planeWs : float4.zero);
                // Negative fade distances clamp to 0, e.g. -2 gives 0; y carries the shape type.
                payload.occlusionData = new float4(disableExpensiveFeatures ? 0f : math.max(0f, occlusion.fadeDistanceToSurface), shapeTypeValue, 0f, 0f);
                // Tiling is clamped to at least 0.001 even with the switch on, and strength and
                // shadow factor are saturated into 0..1, e.g. 1.4 gives 1.
                payload.cookieShadow = new float4(
                    disableExpensiveFeatures
                        ? 0f
                        : cookieShadow.enableCookie ? 1f : 0f,
                    math.max(0.001f, cookieShadow.cookieTiling),
                    disableExpensiveFeatures ? 0f : math.saturate(cookieShadow.cookieStrength),
                    disableExpensiveFeatures ? 0f : math.saturate(cookieShadow.shadowFactor));
                // Without the stage-light component every stage-light field is written as zero
                // vectors.
                var stageLightGpu = stageLightGpuEffectLookup.HasComponent(entity) ? stageLightGpuEffectLookup[entity] : default;
                payload.stageLightColorAAndStartTime = stageLightGpu.colorAAndStartTime;
                payload.stageLightColorBAndDuration = stageLightGpu.colorBAndDuration;
                payload.stageLightColorEffectParams = stageLightGpu.colorEffectParams;
                payload.stageLightIntensityEffectParams0 = stageLightGpu.intensityEffectParams0;
                payload.stageLightIntensityEffectParams1 = stageLightGpu.intensityEffectParams1;
                payload.stageLightLightIntensityEffectParams0 = stageLightGpu.lightIntensityEffectParams0;
                payload.stageLightLightIntensityEffectParams1 = stageLightGpu.lightIntensityEffectParams1;
                payload.stageLightMotionEffectParams0 = stageLightGpu.motionEffectParams0;
                payload.stageLightMotionEffectParams1 = stageLightGpu.motionEffectParams1;
                payload.stageLightMotionEffectParams2 = stageLightGpu.motionEffectParams2;
                payload.stageLightPatternEffectParams0 = stageLightGpu.patternEffectParams0;
                payload.stageLightPatternEffectParams1 = stageLightGpu.patternEffectParams1;
                payload.stageLightPatternEffectParams2 = stageLightGpu.patternEffectParams2;
                payload.stageLightShapeEffectParams0 = stageLightGpu.shapeEffectParams0;
                payload.stageLightShapeEffectParams1 = stageLightGpu.shapeEffectParams1;
                payload.stageLightShapeEffectParams2 = stageLightGpu.shapeEffectParams2;
            }
        }

        public void OnUpdate(ref SystemState state)
        {
            // When legacy mesh rendering is off no job runs, so payloads are not refreshed.
            if (!BeamAccumulationDebugRuntime.UsesLegacyMeshRendering())
            {
                return;
            }

            var job = new BeamGpuPayloadJob
            {
                variantLookup = state.GetComponentLookup<BeamStaticVariant>(true),
                clippingLookup = state.GetComponentLookup<BeamClippingData>(true),
                occlusionLookup = state.GetComponentLookup<BeamOcclusionData>(true),
                occlusionRuntimeLookup = state.GetComponentLookup<BeamOcclusionRuntimeData>(true),
                cookieShadowLookup = state.GetComponentLookup<BeamCookieShadowData>(true),
                shapeLookup = state.GetComponentLookup<BeamShapeRuntime>(true),
                stageLightGpuEffectLookup = state.GetComponentLookup<BeamStageLightGpuEffectData>(true),
                disableExpensiveFeatures = BeamBenchmarkRuntime.ShouldDisableExpensiveFeatures()
            };

            // Chaining onto state.Dependency orders this job after earlier writers of these
            // components.
            state.Dependency = job.ScheduleParallel(state.Dependency);
        }
    }
}
