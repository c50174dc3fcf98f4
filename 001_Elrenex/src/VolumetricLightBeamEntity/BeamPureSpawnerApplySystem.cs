/*
 * Pushes edited spawner settings onto the beam entities each spawner created. Each update it
 * snapshots every entity carrying a BeamPureSpawnerConfig and every spawned beam. For each config
 * whose dirty flag is nonzero, it visits the beams whose tag carries the same spawnerId and whose
 * applied version differs from the config's version. Those beams get their present beam components
 * overwritten from the config, every dirty flag raised and their GPU animation parameters
 * reseeded. Each beam then records the config's version, and the config's dirty flag is cleared.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine.Scripting;

namespace VolumetricLightBeamEntity
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial class BeamPureSpawnerApplySystem : SystemBase
    {
        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this method.
        /// </summary>
        [Preserve]
        protected override void OnUpdate()
        {
            var em = EntityManager;
            // Queries are built with a Temp allocator and disposed at the end of the update.
            // Returning early on an empty result skips allocating the arrays below.
            EntityQuery cfgQ = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<BeamPureSpawnerConfig>()
                .Build(em);
            if (cfgQ.IsEmpty)
            {
                cfgQ.Dispose();
                return;
            }

            // Entities and configs come from the same query, so index i in both arrays refers to
            // the same spawner. That lets the cleared config be written back to cfgEntities[i].
            NativeArray<Entity> cfgEntities = cfgQ.ToEntityArray(Allocator.Temp);
            NativeArray<BeamPureSpawnerConfig> configs = cfgQ.ToComponentDataArray<BeamPureSpawnerConfig>(Allocator.Temp);

            EntityQuery beamQ = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<BeamPureSpawnedTag, BeamPureSpawnedAppliedVersion>()
                .Build(em);
            // Beams are snapshotted once and rescanned for every dirty config, so the cost grows
            // with configs times beams.
            NativeArray<Entity> beamEntities = beamQ.ToEntityArray(Allocator.Temp);

            for (int i = 0; i < configs.Length; i++)
            {
                BeamPureSpawnerConfig cfg = configs[i];
                if (cfg.dirty == 0)
                    continue;

                for (int b = 0; b < beamEntities.Length; b++)
                {
                    Entity e = beamEntities[b];
                    // Skips any snapshot entry whose entity no longer exists.
                    if (!em.Exists(e))
                        continue;

                    BeamPureSpawnedTag tag = em.GetComponentData<BeamPureSpawnedTag>(e);
                    if (tag.spawnerId != cfg.spawnerId)
                        continue;

                    BeamPureSpawnedAppliedVersion app = em.GetComponentData<BeamPureSpawnedAppliedVersion>(e);
                    // A beam already at the config's version is skipped. A config marked dirty
                    // again without a version change therefore leaves already updated beams
                    // untouched.
                    if (app.value == cfg.version)
                        continue;

                    // Each component is written only if the beam already has it, and none is
                    // added. The value is rebuilt as a whole from the config, and integer flags on
                    // the config become bools through != 0.
                    if (em.HasComponent<BeamStaticVariant>(e))
                    {
                        em.SetComponentData(e, new BeamStaticVariant
                        {
                            dimensions = cfg.dimensions,
                            meshType = cfg.meshType,
                            shaderAccuracy = cfg.shaderAccuracy,
                            blendingMode = cfg.blendingMode,
                            colorMode = cfg.colorMode,
                            noiseMode = cfg.noiseMode,
                            geomCap = cfg.geomCap != 0,
                            geomSides = cfg.geomSides,
                            geomSegments = cfg.geomSegments
                        });
                    }

                    if (em.HasComponent<BeamPhotometry>(e))
                    {
                        em.SetComponentData(e, new BeamPhotometry
                        {
                            colorFlatLinear = cfg.flatColorLinear,
                            gradientColor0 = cfg.gradientColor0,
                            gradientColor1 = cfg.gradientColor1,
                            gradientColor2 = cfg.gradientColor2,
                            gradientColor3 = cfg.gradientColor3,
                            intensityInside = cfg.intensityInside,
                            intensityOutside = cfg.intensityOutside,
                            intensityMultiplier = cfg.intensityMultiplier,
                            intensityFromAttachedLight = cfg.intensityFromAttachedLight != 0,
                            colorFromAttachedLight = cfg.colorFromAttachedLight != 0,
                            intensityAdvanced = cfg.intensityAdvanced != 0
                        });
                    }

                    if (em.HasComponent<BeamCone>(e))
                    {
                        em.SetComponentData(e, new BeamCone
                        {
                            spotAngleFromAttachedLight = cfg.spotAngleFromAttachedLight != 0,
                            spotAngleDeg = cfg.spotAngleDeg,
                            coneRadiusStart = cfg.coneRadiusStart,
                            fallOffStart = cfg.fallOffStart,
                            fallOffEnd = cfg.fallOffEnd,
                            cameraClippingDistance = cfg.cameraClippingDistance,
                            tiltFactor = cfg.tiltFactor,
                            skewingForward = cfg.skewingForward
                        });
                    }

                    if (em.HasComponent<BeamAttenuationData>(e))
                    {
                        em.SetComponentData(e, new BeamAttenuationData
                        {
                            attenuation = cfg.attenuation,
                            attenuationBlend = cfg.attenuationBlend,
                            fresnelPow = cfg.fresnelPow,
                            glareFrontal = cfg.glareFrontal,
                            glareBehind = cfg.glareBehind,
                            depthBlendDistance = cfg.depthBlendDistance
                        });
                    }

                    // noiseMode is copied here as well as into BeamStaticVariant, so both hold the
                    // config's value.
                    if (em.HasComponent<BeamNoiseData>(e))
                    {
                        em.SetComponentData(e, new BeamNoiseData
                        {
                            noiseMode = cfg.noiseMode,
                            noiseIntensity = cfg.noiseIntensity,
                            noiseScaleUseGlobal = cfg.noiseScaleUseGlobal != 0,
                            noiseScaleLocal = cfg.noiseScaleLocal,
                            noiseVelocityUseGlobal = cfg.noiseVelocityUseGlobal != 0,
                            noiseVelocityLocal = cfg.noiseVelocityLocal
                        });
                    }

                    if (em.HasComponent<BeamFadeAndCulling>(e))
                    {
                        em.SetComponentData(e, new BeamFadeAndCulling
                        {
                            enableFrustumCulling = cfg.enableFrustumCulling != 0,
                            fadeOutBegin = cfg.fadeOutBegin,
                            fadeOutEnd = cfg.fadeOutEnd
                        });
                    }

                    if (em.HasComponent<BeamDirtyState>(e))
                    {
                        BeamDirtyState ds = em.GetComponentData<BeamDirtyState>(e);
                        // OR keeps any bits already pending and raises every flag, so whatever
                        // reads BeamDirtyState reprocesses the whole beam.
                        ds.flags |= BeamDirtyFlags.All;
                        em.SetComponentData(e, ds);
                    }

                    if (em.HasComponent<BeamGpuAnimationData>(e) && em.HasComponent<LocalToWorld>(e))
                    {
                        BeamGpuAnimationData gpu = em.GetComponentData<BeamGpuAnimationData>(e);
                        LocalToWorld localToWorld = em.GetComponentData<LocalToWorld>(e);
                        // Each value depends only on the beam's index and a channel number, so
                        // reapplying to the same beam gives the same phase, speeds and hue.
                        // Example: rotation speeds 25 to 120 with r1 = 0.4 give 25 + 0.4 × 95 =
                        // 63.
                        float r0 = PseudoRandom01(tag.beamIndex, 0);
                        float r1 = PseudoRandom01(tag.beamIndex, 1);
                        float r2 = PseudoRandom01(tag.beamIndex, 2);
                        float r3 = PseudoRandom01(tag.beamIndex, 3);
                        float r4 = PseudoRandom01(tag.beamIndex, 4);

                        gpu.enabled = cfg.useGpuComputeAnimation != 0 ? 1f : 0f;
                        gpu.phase = r0 * 100f;
                        gpu.rotSpeedDeg = math.lerp(cfg.rotationSpeedMin, cfg.rotationSpeedMax, r1);
                        // Colour and pulse speeds use fixed ranges here, not values from the
                        // config.
                        gpu.colorSpeed = math.lerp(0.05f, 0.35f, r2);
                        gpu.pulseSpeed = math.lerp(0.8f, 2.2f, r3);
                        gpu.baseHue = r4;
                        gpu.spotMin = cfg.spotAngleRange.x;
                        gpu.spotMax = cfg.spotAngleRange.y;
                        gpu.falloffMin = cfg.falloffEndRange.x;
                        gpu.falloffMax = cfg.falloffEndRange.y;
                        gpu.intensityMin = cfg.intensityRange.x;
                        gpu.intensityMax = cfg.intensityRange.y;
                        gpu.scaleYMin = cfg.scaleYRange.x;
                        gpu.scaleYMax = cfg.scaleYRange.y;
                        gpu.minVisualYScale = cfg.minVisualYScale;
                        gpu.maxPitchOffsetDeg = cfg.maxPitchOffset;
                        // basePosition is the beam's world position at the moment this apply runs.
                        gpu.basePosition = localToWorld.Position;
                        em.SetComponentData(e, gpu);
                    }

                    // The version is recorded last, after every write to the beam, so later passes
                    // skip this beam until the config's version changes.
                    app.value = cfg.version;
                    em.SetComponentData(e, app);
                }

                // The dirty flag is cleared even when no beam matched. cfg is a local copy, so it
                // must be written back to take effect.
                cfg.dirty = 0;
                em.SetComponentData(cfgEntities[i], cfg);
            }

            beamEntities.Dispose();
            configs.Dispose();
            cfgEntities.Dispose();
            beamQ.Dispose();
            cfgQ.Dispose();
        }

        /// <summary>
        /// Sine-based hash: the sine of a linear mix of index and channel is scaled up, and only
        /// the fractional part is kept. The result lies in [0, 1) and is identical for identical
        /// inputs.
        /// </summary>
        static float PseudoRandom01(int index, int channel)
        {
            return math.frac(math.sin(index * 12.9898f + channel * 78.233f) * 43758.5453f);
        }
    }
}
