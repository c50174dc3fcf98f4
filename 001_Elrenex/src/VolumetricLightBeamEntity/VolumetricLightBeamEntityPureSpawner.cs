/*
 * Spawns a grid of volumetric light beams as pure ECS entities in the default world, built from
 * one template prefab's beam authoring data and its shared mesh and material. Spawn resolves the
 * template first, then destroys the previous beams and creates one fully populated entity per
 * beam, plus a single config entity holding the spawner-wide settings. During play, Update can
 * re-push that config whenever a hash of the inspector fields and template data changes, gated by
 * frame interval and by editor or player build. Every frame it also writes VR culling limits into
 * static fields on BeamGpuIndirectRenderSystem.
 */
using System.Collections.Generic;
using Elrenex.Features.Client.StageLight;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// MonoBehaviour front end for the beam grid; m_Spawned holds its entities, and the config
    /// entity they all share is tagged with this component's instance ID.
    /// </summary>
    public sealed class VolumetricLightBeamEntityPureSpawner : MonoBehaviour
    {
        /// <summary>
        /// When neither overrideMaterial nor the template supplies a material, TryResolveTemplate
        /// creates a runtime material instead of failing.
        /// </summary>
        public bool autoCreateMaterialIfMissing = true;

        [Header("Spawn")]
        [Min(1)] public int beamCount = 300;
        [Min(1)] public int columns = 20;
        /// <summary>
        /// X is the gap between columns along world X, Y the gap between rows along world Z.
        /// </summary>
        public Vector2 spacing = new Vector2(1.8f, 1.8f);
        public bool respawnOnPlay = true;

        [Header("Template")]
        public GameObject sourcePrefab;
        public Material overrideMaterial;
        /// <summary>
        /// Added to the spawner's Y position for every beam; the grid is always flat.
        /// </summary>
        public float startHeight = 0f;

        [Header("Animation")]
        public bool useGpuComputeAnimation = false;
        public float rotationSpeedMin = 30f;
        public float rotationSpeedMax = 120f;
        public float maxPitchOffset = 12f;
        /// <summary>
        /// The ranges below are copied as min/max pairs into both the per-beam animation data and
        /// the config entity.
        /// </summary>
        public Vector2 spotAngleRange = new Vector2(12f, 55f);
        public Vector2 falloffEndRange = new Vector2(4f, 14f);
        public Vector2 intensityRange = new Vector2(0.35f, 2.2f);
        public Vector2 scaleYRange = new Vector2(0f, 1f);
        [Range(0.001f, 0.2f)] public float minVisualYScale = 0.03f;

        [Header("Shape Quality Preset")]
        public bool forceShapeQualityPreset = false;
        [Range(8, 64)] public int qualityGeomSides = 30;
        [Range(2, 32)] public int qualityGeomSegments = 10;
        public bool qualityGeomCap = false;
        /// <summary>
        /// Multiplies the template's inside and outside intensity, both when entities are spawned
        /// and in every config push.
        /// </summary>
        [Range(0.05f, 1f)] public float intensityScale = 1f;
        [Header("Runtime Live Edit")]
        public bool liveApplyInPlayMode = false;
        /// <summary>
        /// Update pushes only on frames where Time.frameCount is a multiple of this, clamped to at
        /// least 1.
        /// </summary>
        [Min(1)] public int liveApplyEveryNFrames = 1;
        public bool liveApplyInPlayerBuild = false;

        [Header("VR Optimize")]
        public bool autoVrQualityClamp = true;
        [Range(8, 64)] public int vrMaxGeomSides = 8;
        [Range(2, 32)] public int vrMaxGeomSegments = 2;
        public bool vrAllowCap = false;
        /// <summary>
        /// Also gated on XR; when off, ApplyRuntimeVrCullTuning resets only the max visible
        /// instance count to -1.
        /// </summary>
        public bool applyVrRuntimeCullTuning = true;
        [Range(0.05f, 1f)] public float vrDistanceCullScale = 0.35f;
        [Range(10f, 500f)] public float vrDistanceCullMin = 45f;
        [Range(20f, 1000f)] public float vrDistanceCullMax = 160f;
        [Range(0f, 4f)] public float vrMinProjectedRadiusPx = 1.8f;
        [Range(32, 5000)] public int vrMaxVisibleInstances = 2000;

        /// <summary>
        /// Entities created by the last Spawn, destroyed in ClearSpawnedEntities; an empty list
        /// also makes Update skip live edits.
        /// </summary>
        private readonly List<Entity> m_Spawned = new List<Entity>(1024);
        private Entity m_ConfigEntity = Entity.Null;
        /// <summary>
        /// Incremented before each push, so the first push after ClearSpawnedEntities resets it
        /// carries version 1.
        /// </summary>
        private int m_ConfigVersion;
        /// <summary>
        /// Cached authoring component of sourcePrefab, keyed by m_CachedTemplatePrefabId so
        /// swapping the prefab refreshes it.
        /// </summary>
        private VolumeLightBeamAuthoring m_CachedTemplateAuthoring;
        private int m_CachedTemplatePrefabId;
        /// <summary>
        /// int.MinValue stands for nothing applied yet; ClearSpawnedEntities restores it.
        /// </summary>
        private int m_LastAppliedConfigHash = int.MinValue;

        private void Start()
        {
            // Start and OnDisable both put the beam debug runtime into LegacyOnly render mode.
            BeamAccumulationDebugRuntime.SetRenderMode(BeamExperimentalRenderMode.LegacyOnly);
            // Cull tuning runs before the respawn check, so the static limits are set even when
            // respawnOnPlay is off.
            ApplyRuntimeVrCullTuning();
            if (Application.isPlaying && respawnOnPlay)
            {
                Spawn();
            }
        }

        private void OnDisable()
        {
            BeamAccumulationDebugRuntime.SetRenderMode(BeamExperimentalRenderMode.LegacyOnly);
            ClearSpawnedEntities();
        }

        private void Update()
        {
            ApplyRuntimeVrCullTuning();
            // Live edits need play mode, the option enabled and at least one spawned beam.
            if (!Application.isPlaying || !liveApplyInPlayMode || m_Spawned.Count == 0)
            {
                return;
            }

            // In a player build this also needs liveApplyInPlayerBuild.
            if (!Application.isEditor && !liveApplyInPlayerBuild)
            {
                return;
            }

            // Example: with 5, only frames 0, 5, 10 and so on continue; with 1 every frame does.
            var everyN = Mathf.Max(1, liveApplyEveryNFrames);
            if ((Time.frameCount % everyN) != 0)
            {
                return;
            }

            // The hash covers layout, template, animation, quality and VR clamp fields; pushing
            // only when it changes avoids writing the config entity every frame.
            var hash = ComputeRuntimeConfigHash();
            if (hash == m_LastAppliedConfigHash)
            {
                return;
            }

            // Only the config entity is rewritten; the beam entities and their count are left as
            // they are.
            PushConfigToEcs(true);
            m_LastAppliedConfigHash = hash;
        }

        /// <summary>
        /// Replaces any earlier beams; also runs from Start when respawnOnPlay is set.
        /// </summary>
        [ContextMenu("Spawn Pure ECS Beams")]
        public void Spawn()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                Debug.LogError("[VLBE] Default world is not ready.");
                return;
            }

            // The template is resolved before anything is destroyed, so a missing prefab,
            // component, mesh or material logs an error and leaves existing beams in place.
            if (!TryResolveTemplate(out var src, out var sharedMesh, out var sharedMaterial))
            {
                return;
            }

            var em = world.EntityManager;
            // Also destroys the config entity and resets the version and hash; EnsureConfigEntity
            // near the end creates a new one.
            ClearSpawnedEntities();

            // Example: 300 beams in 20 columns gives 15 rows; 25 beams gives 2 rows, the second
            // holding 5 beams.
            var rows = Mathf.CeilToInt((float)beamCount / columns);
            var w = (columns - 1) * spacing.x;
            var h = (rows - 1) * spacing.y;
            // Centres the full grid on the spawner. With 20 columns, 15 rows and spacing 1.8, w is
            // 34.2 and h is 25.2, so the first beam sits at (-17.1, startHeight, -12.6) from the
            // spawner.
            var start = (float3)transform.position + new float3(-w * 0.5f, startHeight, -h * 0.5f);

            for (int i = 0; i < beamCount; i++)
            {
                // Example: i = 45 with 20 columns gives column 5, row 2, offset (9, 0, 3.6) from
                // start.
                var c = i % columns;
                var r = i / columns;
                var pos = start + new float3(c * spacing.x, 0f, r * spacing.y);
                var rot = quaternion.identity;
                var scale = new float3(1f, 1f, 1f);

                // Per-beam data is adjusted in the same order PushConfigToEcs uses: intensity
                // scale, optional quality preset, then the VR clamp.
                var d = src.data;
                d.intensityOutside *= intensityScale;
                d.intensityInside *= intensityScale;
                if (forceShapeQualityPreset)
                {
                    d.geomSides = qualityGeomSides;
                    d.geomSegments = qualityGeomSegments;
                    d.geomCap = qualityGeomCap;
                }
                ApplyVrQualityClamp(ref d);

                var e = em.CreateEntity();
                FillEntity(em, e, d, sharedMesh, sharedMaterial, src.subMeshIndex, src.layer, pos, rot, scale);
                // Each beam is bound to no group: group fields are -1 or None, and its index in
                // the group is its grid index.
                em.AddComponentData(e, new BeamGroupBinding
                {
                    beamId = i,
                    spawnerId = GetInstanceID(),
                    groupId = -1,
                    groupInstanceId = -1,
                    beamIndexInGroup = i,
                    groupType = CategoriesGroupLight.None,
                    mirrorAxis = MirrorAxis.None
                });
                // Spawner instance ID plus grid index mark which spawner created the beam.
                em.AddComponentData(e, new BeamPureSpawnedTag { spawnerId = GetInstanceID(), beamIndex = i });
                // Starts at 0; config versions pushed after a clear start at 1.
                em.AddComponentData(e, new BeamPureSpawnedAppliedVersion { value = 0 });
                AddAnimation(em, e, i, pos);
                m_Spawned.Add(e);
            }

            // Recreated here because ClearSpawnedEntities destroyed the previous config entity.
            EnsureConfigEntity(em);
            PushConfigToEcs(true);
            // Stored so Update does not push the same configuration again on its next eligible
            // frame.
            m_LastAppliedConfigHash = ComputeRuntimeConfigHash();
        }

        [ContextMenu("Apply Runtime Properties To Spawned")]
        public void ApplyRuntimePropertiesToSpawned()
        {
            PushConfigToEcs(true);
            m_LastAppliedConfigHash = ComputeRuntimeConfigHash();
        }

        /// <summary>
        /// Returns false after logging when any part is missing. The mesh is generated from the
        /// template's data when the template asks for that or has no mesh of its own. The material
        /// comes from overrideMaterial first, then the template's material, then an auto-created
        /// one.
        /// </summary>
        private bool TryResolveTemplate(out VolumeLightBeamAuthoring src, out Mesh sharedMesh, out Material sharedMaterial)
        {
            src = null;
            sharedMesh = null;
            sharedMaterial = null;

            if (sourcePrefab == null)
            {
                Debug.LogError("[VLBE] sourcePrefab is null.");
                return false;
            }

            src = GetTemplateAuthoringCached();
            if (src == null)
            {
                Debug.LogError("[VLBE] sourcePrefab must have VolumeLightBeamAuthoring.");
                return false;
            }

            // The config is built even when the template's own mesh ends up being used.
            var cfg = VolumeLightBeamMeshGenerator.BuildConfig(src.data);
            sharedMesh = src.generateMeshFromConfig || src.mesh == null
                ? VolumeLightBeamMeshGenerator.GetOrCreateShared(cfg)
                : src.mesh;

            sharedMaterial = overrideMaterial != null ? overrideMaterial : src.material;
            if (sharedMaterial == null && autoCreateMaterialIfMissing)
            {
                // Named and keyed by the template's blending mode.
                sharedMaterial = VolumeLightBeamMaterialUtils.GetOrCreateRuntimeAutoMaterial("VLBE_PureSpawner_AutoMat", src.data.blendingMode);
            }

            if (sharedMesh == null || sharedMaterial == null)
            {
                Debug.LogError("[VLBE] Template mesh/material is missing.");
                return false;
            }

            // Changes the shared material object itself, so other users of the override or
            // template material see the new blend mode and instancing flag.
            VolumeLightBeamMaterialUtils.ApplyBlendingMode(sharedMaterial, src.data.blendingMode);
            sharedMaterial.enableInstancing = true;
            return true;
        }

        /// <summary>
        /// Adds the full component set a beam entity carries, copying authoring values into ECS
        /// components. Runtime-only state starts with neutral values and BeamDirtyState is set to
        /// All, so every part of the beam is marked dirty on creation.
        /// </summary>
        private void FillEntity(EntityManager em, Entity entity, BeamAuthoringData d, Mesh mesh, Material material, int subMeshIndex, int layer, float3 pos, quaternion rot, float3 scale)
        {
            em.AddComponentData(entity, default(BeamTag));
            em.AddComponentData(entity, new BeamStaticVariant
            {
                dimensions = d.dimensions,
                meshType = d.meshType,
                shaderAccuracy = d.shaderAccuracy,
                blendingMode = d.blendingMode,
                colorMode = d.colorMode,
                noiseMode = d.noiseMode,
                geomCap = d.geomCap,
                geomSides = d.geomSides,
                geomSegments = d.geomSegments
            });
            em.AddComponentData(entity, new BeamPhotometry
            {
                colorFlatLinear = ToFloat4Linear(d.flatColor),
                gradientColor0 = ToFloat4Linear(d.gradient4.color0),
                gradientColor1 = ToFloat4Linear(d.gradient4.color1),
                gradientColor2 = ToFloat4Linear(d.gradient4.color2),
                gradientColor3 = ToFloat4Linear(d.gradient4.color3),
                intensityInside = d.intensityInside,
                intensityOutside = d.intensityOutside,
                intensityMultiplier = d.intensityMultiplier,
                intensityFromAttachedLight = d.intensityFromAttachedLight,
                colorFromAttachedLight = d.colorFromAttachedLight,
                intensityAdvanced = d.intensityAdvanced
            });
            em.AddComponentData(entity, new BeamCone
            {
                spotAngleFromAttachedLight = d.spotAngleFromAttachedLight,
                spotAngleDeg = d.spotAngleDeg,
                coneRadiusStart = d.coneRadiusStart,
                fallOffStart = d.fallOffStart,
                fallOffEnd = d.fallOffEnd,
                cameraClippingDistance = d.cameraClippingDistance,
                tiltFactor = d.tiltFactor,
                skewingForward = math.normalizesafe((float3)d.skewingLocalForwardDirection, new float3(0f, 0f, 1f))
            });
            em.AddComponentData(entity, new BeamAttenuationData
            {
                attenuation = d.attenuation,
                attenuationBlend = d.attenuationBlend,
                fresnelPow = d.fresnelPow,
                glareFrontal = d.glareFrontal,
                glareBehind = d.glareBehind,
                depthBlendDistance = d.depthBlendDistance
            });
            em.AddComponentData(entity, new BeamNoiseData
            {
                noiseMode = d.noiseMode,
                noiseIntensity = d.noiseIntensity,
                noiseScaleUseGlobal = d.noiseScaleUseGlobal,
                noiseScaleLocal = d.noiseScaleLocal,
                noiseVelocityUseGlobal = d.noiseVelocityUseGlobal,
                noiseVelocityLocal = (float3)d.noiseVelocityLocal
            });
            em.AddComponentData(entity, new BeamCookieShadowData
            {
                enableCookie = d.enableCookie,
                cookieTiling = d.cookieTiling,
                cookieStrength = d.cookieStrength,
                shadowFactor = d.shadowFactor
            });
            em.AddComponentData(entity, new BeamFadeAndCulling
            {
                enableFrustumCulling = d.enableFrustumCulling,
                fadeOutBegin = d.fadeOutBegin,
                fadeOutEnd = d.fadeOutEnd
            });
            em.AddComponentData(entity, new BeamClippingData
            {
                enableAdditionalClippingPlane = d.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = new float4(d.additionalClippingPlaneWs.x, d.additionalClippingPlaneWs.y, d.additionalClippingPlaneWs.z, d.additionalClippingPlaneWs.w)
            });
            em.AddComponentData(entity, new BeamOcclusionData
            {
                enabled = d.enableRaycastOcclusion,
                layerMask = d.occlusionLayerMask,
                considerTriggers = d.occlusionConsiderTriggers,
                planeAlignment = d.occlusionPlaneAlignment,
                planeOffset = d.occlusionPlaneOffset,
                fadeDistanceToSurface = math.max(0f, d.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, d.occlusionUpdateEveryNFrames)
            });
            // No occlusion plane exists yet at spawn.
            em.AddComponentData(entity, new BeamOcclusionRuntimeData
            {
                hasPlane = false,
                planeWs = float4.zero
            });
            em.AddComponentData(entity, new BeamLodPolicy
            {
                nearUpdateInterval = d.nearUpdateInterval,
                midUpdateInterval = d.midUpdateInterval,
                farUpdateInterval = d.farUpdateInterval,
                nearDistance = d.nearDistance,
                midDistance = d.midDistance,
                farDistance = d.farDistance
            });
            // Cone geometry fields start at zero or identity values; geometry distance starts at
            // fallOffEnd and the update interval at the near interval, at least 1.
            em.AddComponentData(entity, new BeamRuntimeState
            {
                coneRadiusEnd = 0f,
                coneAngleRad = 0f,
                maxGeometryDistance = d.fallOffEnd,
                coneApexOffsetZ = 0f,
                coneSlopeCosSin = new float2(1f, 0f),
                attenuationLerpLinearQuad = 1f,
                updateInterval = math.max(1, d.nearUpdateInterval),
                nextUpdateFrame = 0,
                fadeOutFactor = 1f,
                isVisible = true
            });
            em.AddComponentData(entity, new BeamDirtyState { flags = BeamDirtyFlags.All });
            em.AddComponentData(entity, default(BeamRenderInstanceData));
            em.AddComponentData(entity, default(BeamGpuPayload));
            em.AddBuffer<BeamPropertyCommand>(entity);
            // Unit scale and identity rotation, so the matrix only places the beam at its grid
            // position.
            em.AddComponentData(entity, new LocalToWorld { Value = float4x4.TRS(pos, rot, scale) });
            // Mesh and material are UnityEngine objects, so they go on a managed component added
            // with AddComponentObject.
            em.AddComponentObject(entity, new BeamRenderReference
            {
                mesh = mesh,
                material = material,
                subMeshIndex = subMeshIndex,
                layer = layer
            });
        }

        private void AddAnimation(EntityManager em, Entity entity, int index, float3 pos)
        {
            if (!useGpuComputeAnimation)
            {
                return;
            }

            em.AddComponentData(entity, BuildAnimData(index, pos));
        }

        /// <summary>
        /// Outside play mode only the list is emptied: no entities are destroyed, and the config
        /// entity, version and hash are left as they are.
        /// </summary>
        private void ClearSpawnedEntities()
        {
            if (!Application.isPlaying)
            {
                m_Spawned.Clear();
                return;
            }

            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return;
            }

            var em = world.EntityManager;
            for (int i = 0; i < m_Spawned.Count; i++)
            {
                // Skips entities already destroyed by other code, so DestroyEntity is never called
                // on a missing entity.
                if (em.Exists(m_Spawned[i]))
                {
                    em.DestroyEntity(m_Spawned[i]);
                }
            }
            m_Spawned.Clear();

            if (m_ConfigEntity != Entity.Null && em.Exists(m_ConfigEntity))
            {
                em.DestroyEntity(m_ConfigEntity);
            }
            m_ConfigEntity = Entity.Null;
            m_ConfigVersion = 0;
            m_LastAppliedConfigHash = int.MinValue;
        }

        private static float4 ToFloat4Linear(Color c)
        {
            // Converts the gamma-space color to linear before packing it as RGBA.
            var l = c.linear;
            return new float4(l.r, l.g, l.b, l.a);
        }

        /// <summary>
        /// With XR enabled, caps sides and segments at the VR maximums but keeps them within 8–64
        /// and 2–32. Example: 30 sides with a VR maximum of 8 gives 8; 10 segments with a maximum
        /// of 2 gives 2. Caps are removed unless vrAllowCap is on.
        /// </summary>
        private void ApplyVrQualityClamp(ref BeamAuthoringData d)
        {
            if (!autoVrQualityClamp || !UnityEngine.XR.XRSettings.enabled)
            {
                return;
            }

            d.geomSides = math.clamp(math.min(d.geomSides, vrMaxGeomSides), 8, 64);
            d.geomSegments = math.clamp(math.min(d.geomSegments, vrMaxGeomSegments), 2, 32);
            if (!vrAllowCap)
            {
                d.geomCap = false;
            }
        }

        /// <summary>
        /// Writes global statics, so every beam drawn by that system is affected, not just this
        /// spawner's. Values are clamped to lower bounds, and the maximum distance is raised to at
        /// least the minimum: min 200 with max 160 gives max 200.
        /// </summary>
        private void ApplyRuntimeVrCullTuning()
        {
            if (!applyVrRuntimeCullTuning || !UnityEngine.XR.XRSettings.enabled)
            {
                // Only the instance limit is reset here; the other statics keep whatever values
                // were last written.
                BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances = -1;
                return;
            }

            BeamGpuIndirectRenderSystem.RuntimeDistanceCullScale = math.max(0.05f, vrDistanceCullScale);
            BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin = math.max(10f, vrDistanceCullMin);
            BeamGpuIndirectRenderSystem.RuntimeDistanceCullMax = math.max(BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin, vrDistanceCullMax);
            BeamGpuIndirectRenderSystem.RuntimeMinProjectedRadiusPx = math.max(0f, vrMinProjectedRadiusPx);
            BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances = math.max(32, vrMaxVisibleInstances);
            // Logs the applied values once every 300 frames instead of every frame.
            if (Application.isPlaying && (Time.frameCount % 300) == 0)
            {
                Debug.Log("[VLBE/VR] cull scale=" + BeamGpuIndirectRenderSystem.RuntimeDistanceCullScale.ToString("0.##") +
                          " min=" + BeamGpuIndirectRenderSystem.RuntimeDistanceCullMin.ToString("0.#") +
                          " max=" + BeamGpuIndirectRenderSystem.RuntimeDistanceCullMax.ToString("0.#") +
                          " minPx=" + BeamGpuIndirectRenderSystem.RuntimeMinProjectedRadiusPx.ToString("0.##") +
                          " maxVisible=" + BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances +
                          " xrEnabled=" + UnityEngine.XR.XRSettings.enabled);
            }
        }

        /// <summary>
        /// Per-beam animation parameters. The random values are keyed only by beam index and
        /// channel, so the same index gets the same values on every spawn. Example: a random value
        /// of 0.5 with the default 30–120 range gives 75 degrees per second.
        /// </summary>
        private BeamGpuAnimationData BuildAnimData(int index, float3 basePos)
        {
            return new BeamGpuAnimationData
            {
                enabled = 1f,
                phase = PseudoRandom01(index, 0) * 100f,
                rotSpeedDeg = Mathf.Lerp(rotationSpeedMin, rotationSpeedMax, PseudoRandom01(index, 1)),
                colorSpeed = Mathf.Lerp(0.05f, 0.35f, PseudoRandom01(index, 2)),
                pulseSpeed = Mathf.Lerp(0.8f, 2.2f, PseudoRandom01(index, 3)),
                baseHue = PseudoRandom01(index, 4),
                spotMin = spotAngleRange.x,
                spotMax = spotAngleRange.y,
                falloffMin = falloffEndRange.x,
                falloffMax = falloffEndRange.y,
                intensityMin = intensityRange.x,
                intensityMax = intensityRange.y,
                scaleYMin = scaleYRange.x,
                scaleYMax = scaleYRange.y,
                minVisualYScale = minVisualYScale,
                maxPitchOffsetDeg = maxPitchOffset,
                basePosition = basePos
            };
        }

        /// <summary>
        /// Deterministic value in [0, 1) from a sine of index and channel; Mathf.Repeat folds
        /// negative sine results into the same range.
        /// </summary>
        private static float PseudoRandom01(int index, int channel)
        {
            return Mathf.Repeat(Mathf.Sin(index * 12.9898f + channel * 78.233f) * 43758.5453f, 1f);
        }

        /// <summary>
        /// Combines fields with h * 31 + value, wrapping on int overflow. Culling, live-edit and XR
        /// state are not included, so changing them alone never triggers a push. A different
        /// configuration that happens to produce the same hash is also skipped.
        /// </summary>
        private int ComputeRuntimeConfigHash()
        {
            var h = 17;
            h = h * 31 + beamCount;
            h = h * 31 + columns;
            h = h * 31 + spacing.GetHashCode();
            h = h * 31 + startHeight.GetHashCode();
            h = h * 31 + (sourcePrefab != null ? sourcePrefab.GetInstanceID() : 0);
            h = h * 31 + (overrideMaterial != null ? overrideMaterial.GetInstanceID() : 0);
            h = h * 31 + (autoCreateMaterialIfMissing ? 1 : 0);
            h = h * 31 + (useGpuComputeAnimation ? 1 : 0);
            h = h * 31 + rotationSpeedMin.GetHashCode();
            h = h * 31 + rotationSpeedMax.GetHashCode();
            h = h * 31 + maxPitchOffset.GetHashCode();
            h = h * 31 + spotAngleRange.GetHashCode();
            h = h * 31 + falloffEndRange.GetHashCode();
            h = h * 31 + intensityRange.GetHashCode();
            h = h * 31 + scaleYRange.GetHashCode();
            h = h * 31 + minVisualYScale.GetHashCode();
            h = h * 31 + (forceShapeQualityPreset ? 1 : 0);
            h = h * 31 + qualityGeomSides;
            h = h * 31 + qualityGeomSegments;
            h = h * 31 + (qualityGeomCap ? 1 : 0);
            h = h * 31 + intensityScale.GetHashCode();
            h = h * 31 + (autoVrQualityClamp ? 1 : 0);
            h = h * 31 + vrMaxGeomSides;
            h = h * 31 + vrMaxGeomSegments;
            h = h * 31 + (vrAllowCap ? 1 : 0);
            // Template data, mesh, material, submesh and layer are part of the hash, so edits to
            // the prefab's authoring component are also picked up.
            if (sourcePrefab != null)
            {
                var t = GetTemplateAuthoringCached();
                if (t != null)
                {
                    h = h * 31 + ComputeBeamDataHash(t.data);
                    h = h * 31 + (t.mesh != null ? t.mesh.GetInstanceID() : 0);
                    h = h * 31 + (t.material != null ? t.material.GetInstanceID() : 0);
                    h = h * 31 + t.subMeshIndex;
                    h = h * 31 + t.layer;
                }
            }
            return h;
        }

        /// <summary>
        /// Creates the config entity only if it is missing, with version 0 and dirty set;
        /// PushConfigToEcs then fills in the real values.
        /// </summary>
        private void EnsureConfigEntity(EntityManager em)
        {
            if (m_ConfigEntity != Entity.Null && em.Exists(m_ConfigEntity))
            {
                return;
            }

            m_ConfigEntity = em.CreateEntity();
            em.AddComponentData(m_ConfigEntity, new BeamPureSpawnerConfig
            {
                spawnerId = GetInstanceID(),
                version = 0,
                dirty = 1,
            });
        }

        /// <summary>
        /// Returns without logging when the world, prefab or authoring component is missing.
        /// Otherwise it applies the same preset and VR clamp as Spawn and overwrites the whole
        /// config component, so any field not set here becomes its default. Every caller shown
        /// passes true for forceDirty.
        /// </summary>
        private void PushConfigToEcs(bool forceDirty)
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated || sourcePrefab == null)
            {
                return;
            }

            var t = GetTemplateAuthoringCached();
            if (t == null)
            {
                return;
            }

            var em = world.EntityManager;
            EnsureConfigEntity(em);
            // Incremented before the write, so each push carries a new version.
            m_ConfigVersion++;

            var d = t.data;
            if (forceShapeQualityPreset)
            {
                d.geomSides = qualityGeomSides;
                d.geomSegments = qualityGeomSegments;
                d.geomCap = qualityGeomCap;
            }
            ApplyVrQualityClamp(ref d);

            em.SetComponentData(m_ConfigEntity, new BeamPureSpawnerConfig
            {
                spawnerId = GetInstanceID(),
                version = m_ConfigVersion,
                dirty = forceDirty ? (byte)1 : (byte)0,
                useGpuComputeAnimation = useGpuComputeAnimation ? (byte)1 : (byte)0,
                dimensions = d.dimensions,
                meshType = d.meshType,
                shaderAccuracy = d.shaderAccuracy,
                blendingMode = d.blendingMode,
                colorMode = d.colorMode,
                noiseMode = d.noiseMode,
                geomCap = d.geomCap ? (byte)1 : (byte)0,
                geomSides = d.geomSides,
                geomSegments = d.geomSegments,
                flatColorLinear = ToFloat4Linear(d.flatColor),
                gradientColor0 = ToFloat4Linear(d.gradient4.color0),
                gradientColor1 = ToFloat4Linear(d.gradient4.color1),
                gradientColor2 = ToFloat4Linear(d.gradient4.color2),
                gradientColor3 = ToFloat4Linear(d.gradient4.color3),
                intensityFromAttachedLight = d.intensityFromAttachedLight ? (byte)1 : (byte)0,
                colorFromAttachedLight = d.colorFromAttachedLight ? (byte)1 : (byte)0,
                intensityAdvanced = d.intensityAdvanced ? (byte)1 : (byte)0,
                intensityInside = d.intensityInside * intensityScale,
                intensityOutside = d.intensityOutside * intensityScale,
                intensityMultiplier = d.intensityMultiplier,
                spotAngleFromAttachedLight = d.spotAngleFromAttachedLight ? (byte)1 : (byte)0,
                spotAngleDeg = d.spotAngleDeg,
                coneRadiusStart = d.coneRadiusStart,
                fallOffStart = d.fallOffStart,
                fallOffEnd = d.fallOffEnd,
                cameraClippingDistance = d.cameraClippingDistance,
                tiltFactor = d.tiltFactor,
                skewingForward = math.normalizesafe((float3)d.skewingLocalForwardDirection, new float3(0f, 0f, 1f)),
                attenuation = d.attenuation,
                attenuationBlend = d.attenuationBlend,
                fresnelPow = d.fresnelPow,
                glareFrontal = d.glareFrontal,
                glareBehind = d.glareBehind,
                depthBlendDistance = d.depthBlendDistance,
                noiseIntensity = d.noiseIntensity,
                noiseScaleUseGlobal = d.noiseScaleUseGlobal ? (byte)1 : (byte)0,
                noiseScaleLocal = d.noiseScaleLocal,
                noiseVelocityUseGlobal = d.noiseVelocityUseGlobal ? (byte)1 : (byte)0,
                noiseVelocityLocal = (float3)d.noiseVelocityLocal,
                enableFrustumCulling = d.enableFrustumCulling ? (byte)1 : (byte)0,
                fadeOutBegin = d.fadeOutBegin,
                fadeOutEnd = d.fadeOutEnd,
                rotationSpeedMin = rotationSpeedMin,
                rotationSpeedMax = rotationSpeedMax,
                maxPitchOffset = maxPitchOffset,
                spotAngleRange = spotAngleRange,
                falloffEndRange = falloffEndRange,
                intensityRange = intensityRange,
                scaleYRange = scaleYRange,
                minVisualYScale = minVisualYScale
            });
        }

        /// <summary>
        /// Refetches the component when nothing is cached, when the cached component no longer
        /// exists, or when the prefab's instance ID has changed. A prefab without the component is
        /// therefore queried again on every call.
        /// </summary>
        private VolumeLightBeamAuthoring GetTemplateAuthoringCached()
        {
            if (sourcePrefab == null)
            {
                m_CachedTemplateAuthoring = null;
                m_CachedTemplatePrefabId = 0;
                return null;
            }

            var id = sourcePrefab.GetInstanceID();
            if (m_CachedTemplateAuthoring == null || m_CachedTemplatePrefabId != id)
            {
                m_CachedTemplateAuthoring = sourcePrefab.GetComponent<VolumeLightBeamAuthoring>();
                m_CachedTemplatePrefabId = id;
            }
            return m_CachedTemplateAuthoring;
        }

        /// <summary>
        /// Hashes every BeamAuthoringData field read in this class with (h * 31) ^ value. Example:
        /// starting from 17 with value 2, 17 * 31 = 527 and 527 ^ 2 = 525.
        /// </summary>
        private static int ComputeBeamDataHash(BeamAuthoringData d)
        {
            var h = 17;
            AddHash(ref h, (int)d.dimensions);
            AddHash(ref h, (int)d.meshType);
            AddHash(ref h, (int)d.shaderAccuracy);
            AddHash(ref h, (int)d.blendingMode);
            AddHash(ref h, (int)d.colorMode);
            AddHash(ref h, d.flatColor);
            AddHash(ref h, d.gradient4.color0);
            AddHash(ref h, d.gradient4.color1);
            AddHash(ref h, d.gradient4.color2);
            AddHash(ref h, d.gradient4.color3);
            AddHash(ref h, d.colorFromAttachedLight);
            AddHash(ref h, d.intensityFromAttachedLight);
            AddHash(ref h, d.intensityAdvanced);
            AddHash(ref h, d.intensityInside);
            AddHash(ref h, d.intensityOutside);
            AddHash(ref h, d.intensityMultiplier);
            AddHash(ref h, d.spotAngleFromAttachedLight);
            AddHash(ref h, d.spotAngleDeg);
            AddHash(ref h, d.coneRadiusStart);
            AddHash(ref h, d.fallOffStart);
            AddHash(ref h, d.fallOffEnd);
            AddHash(ref h, d.cameraClippingDistance);
            AddHash(ref h, d.tiltFactor);
            AddHash(ref h, d.skewingLocalForwardDirection);
            AddHash(ref h, d.geomCap);
            AddHash(ref h, d.geomSides);
            AddHash(ref h, d.geomSegments);
            AddHash(ref h, (int)d.attenuation);
            AddHash(ref h, d.attenuationBlend);
            AddHash(ref h, d.fresnelPow);
            AddHash(ref h, d.glareFrontal);
            AddHash(ref h, d.glareBehind);
            AddHash(ref h, d.depthBlendDistance);
            AddHash(ref h, (int)d.noiseMode);
            AddHash(ref h, d.noiseIntensity);
            AddHash(ref h, d.noiseScaleUseGlobal);
            AddHash(ref h, d.noiseScaleLocal);
            AddHash(ref h, d.noiseVelocityUseGlobal);
            AddHash(ref h, d.noiseVelocityLocal);
            AddHash(ref h, d.enableCookie);
            AddHash(ref h, d.cookieTiling);
            AddHash(ref h, d.cookieStrength);
            AddHash(ref h, d.shadowFactor);
            AddHash(ref h, d.enableFrustumCulling);
            AddHash(ref h, d.fadeOutBegin);
            AddHash(ref h, d.fadeOutEnd);
            AddHash(ref h, d.enableAdditionalClippingPlane);
            AddHash(ref h, d.additionalClippingPlaneWs);
            AddHash(ref h, d.enableRaycastOcclusion);
            AddHash(ref h, d.occlusionLayerMask);
            AddHash(ref h, d.occlusionConsiderTriggers);
            AddHash(ref h, (int)d.occlusionPlaneAlignment);
            AddHash(ref h, d.occlusionPlaneOffset);
            AddHash(ref h, d.occlusionFadeDistanceToSurface);
            AddHash(ref h, d.occlusionUpdateEveryNFrames);
            AddHash(ref h, d.nearUpdateInterval);
            AddHash(ref h, d.midUpdateInterval);
            AddHash(ref h, d.farUpdateInterval);
            AddHash(ref h, d.nearDistance);
            AddHash(ref h, d.midDistance);
            AddHash(ref h, d.farDistance);
            return h;
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so this computes (h * 31) ^ v.
        /// </summary>
        private static void AddHash(ref int h, int v) { h = h * 31 ^ v; }
        private static void AddHash(ref int h, bool v) { h = h * 31 ^ (v ? 1 : 0); }
        private static void AddHash(ref int h, float v) { h = h * 31 ^ v.GetHashCode(); }
        /// <summary>
        /// Vector and color overloads hash their components one at a time in x, y, z, w or r, g, b,
        /// a order, so swapping two components changes the result.
        /// </summary>
        private static void AddHash(ref int h, Vector2 v) { AddHash(ref h, v.x); AddHash(ref h, v.y); }
        private static void AddHash(ref int h, Vector3 v) { AddHash(ref h, v.x); AddHash(ref h, v.y); AddHash(ref h, v.z); }
        private static void AddHash(ref int h, Vector4 v) { AddHash(ref h, v.x); AddHash(ref h, v.y); AddHash(ref h, v.z); AddHash(ref h, v.w); }
        private static void AddHash(ref int h, Color c) { AddHash(ref h, c.r); AddHash(ref h, c.g); AddHash(ref h, c.b); AddHash(ref h, c.a); }
    }
}
