/*
 * Each simulation frame, this system builds or refreshes volumetric beam entities from config
 * entities that carry template data, a render template and a buffer of spawn items. When a
 * config's layout flag is set, OnUpdate destroys the beams owned by that builder id and spawns new
 * ones. Each new beam's world transform comes from the config's root transform combined with the
 * item's local transform. When only the template flag is set and prefab sync is on, it rewrites
 * the components of the existing owned beams instead. Both paths convert template data through the
 * same To* helpers. A config whose mesh or material is null keeps its flags set and is examined
 * again on the next update.
 */
namespace VolumetricLightBeamEntity
{
    using Unity.Collections;
    using Unity.Entities;
    using Unity.Mathematics;
    using Unity.Transforms;
    using UnityEngine;
    using UnityEngine.Scripting;

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public class BuilderGroupLightBuilderSystem : SystemBase
    {
        private static readonly bool LogBuilderTemplateSync = false;
        /// <summary>
        /// Matches configs that carry all four builder components. Only the config component is
        /// read-write, because it is the one whose dirty flags get cleared.
        /// </summary>
        private EntityQuery m_ConfigQuery;
        /// <summary>
        /// Matches every beam created by SpawnLayout through its owner component. Both the destroy
        /// pass and the template-refresh pass use it, filtering by builder id.
        /// </summary>
        private EntityQuery m_OwnerQuery;

        [Preserve]
        public BuilderGroupLightBuilderSystem()
        {
        }

        [Preserve]
        protected override void OnCreate()
        {
            m_ConfigQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadWrite<BuilderGroupLightConfig>(),
                    ComponentType.ReadOnly<BuilderGroupLightTemplateData>(),
                    ComponentType.ReadOnly<BuilderGroupLightTemplateRef>(),
                    ComponentType.ReadOnly<BuilderGroupLightSpawnItem>()
                }
            });

            m_OwnerQuery = GetEntityQuery(ComponentType.ReadOnly<BuilderGroupLightBeamOwner>());
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Skips the array allocation entirely when no config entity exists.
            if (m_ConfigQuery.IsEmptyIgnoreFilter)
            {
                return;
            }

            var em = EntityManager;
            // The configs are copied into an array because the loop creates and destroys entities.
            // Those structural changes would invalidate direct query iteration.
            using var configs = m_ConfigQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < configs.Length; i++)
            {
                var configEntity = configs[i];
                // Defensive check that the entity is still alive by the time index i is reached.
                if (!em.Exists(configEntity))
                {
                    continue;
                }

                var cfg = em.GetComponentData<BuilderGroupLightConfig>(configEntity);
                bool layoutDirty = cfg.layoutDirty != 0;
                // A set templateDirty flag only counts when syncFromSourcePrefab is nonzero;
                // otherwise it is left set and ignored.
                bool templateDirty = cfg.templateDirty != 0 && cfg.syncFromSourcePrefab != 0;

                // Example: layoutDirty=0, templateDirty=1, syncFromSourcePrefab=0 means both
                // booleans are false, so the config is skipped and its flags are left unchanged.
                if (!layoutDirty && !templateDirty)
                {
                    continue;
                }

                if (!em.HasComponent<BuilderGroupLightTemplateData>(configEntity)
                    || !em.HasComponent<BuilderGroupLightTemplateRef>(configEntity))
                {
                    continue;
                }

                var template = em.GetComponentData<BuilderGroupLightTemplateData>(configEntity);
                var templateRef = em.GetComponentObject<BuilderGroupLightTemplateRef>(configEntity);
                // Every beam's render reference copies this mesh and material, so neither may be
                // null. Skipping without clearing the flags means the config is retried on the
                // next update.
                if (templateRef == null || templateRef.mesh == null || templateRef.material == null)
                {
                    MaybeLogMissingTemplateResources(configEntity, in cfg, templateRef);
                    continue;
                }

                // The material is shared by all beams of this config and is changed in place. It
                // gets the template's blending mode and GPU instancing on every processing pass,
                // including template-only refreshes.
                VolumeLightBeamMaterialUtils.ApplyBlendingMode(templateRef.material, template.blendingMode);
                templateRef.material.enableInstancing = true;

                if (layoutDirty)
                {
                    var spawnBuffer = em.GetBuffer<BuilderGroupLightSpawnItem>(configEntity, false);
                    // The spawn items are copied out because SpawnLayout creates entities and adds
                    // components. Those structural changes invalidate DynamicBuffer handles taken
                    // before them.
                    var spawnItems = new NativeArray<BuilderGroupLightSpawnItem>(spawnBuffer.Length, Allocator.Temp);
                    try
                    {
                        for (int j = 0; j < spawnBuffer.Length; j++)
                        {
                            spawnItems[j] = spawnBuffer[j];
                        }

                        // Old beams are destroyed before spawning, so a rebuild replaces beams
                        // rather than duplicating them. Matching is by builderId alone.
                        DestroyOwnedBeams(em, cfg.builderId);
                        SpawnLayout(em, configEntity, in cfg, in template, templateRef, spawnItems);
                        cfg.layoutDirty = 0;
                        // Freshly spawned beams already carry the current template, so a pending
                        // template refresh is cleared as well.
                        cfg.templateDirty = 0;
                        // cfg is a copy of the component, so the cleared flags must be written
                        // back to persist.
                        em.SetComponentData(configEntity, cfg);
                        // This skips the template-only branch; the finally block still disposes
                        // the temporary array.
                        continue;
                    }
                    finally
                    {
                        // Disposal runs on both normal exit and exceptions, and only for an
                        // allocated array.
                        if (spawnItems.IsCreated)
                        {
                            spawnItems.Dispose();
                        }
                    }
                }

                if (templateDirty)
                {
                    // Runs only when the layout was not dirty, updating existing beams in place
                    // without recreating them.
                    ApplyTemplateToOwnedBeams(em, cfg.builderId, in template, templateRef);
                    cfg.templateDirty = 0;
                    em.SetComponentData(configEntity, cfg);
                }
            }
        }

        private int m_LastMissingTemplateLogFrame = -1024;

        private void MaybeLogMissingTemplateResources(Entity configEntity, in BuilderGroupLightConfig cfg, BuilderGroupLightTemplateRef templateRef)
        {
        }

        /// <summary>
        /// Destroys every owner-tagged beam whose builderId matches. The owners are snapshotted
        /// first because DestroyEntity is a structural change.
        /// </summary>
        private void DestroyOwnedBeams(EntityManager em, int builderId)
        {
            if (m_OwnerQuery.IsEmptyIgnoreFilter)
            {
                return;
            }

            using var owners = m_OwnerQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < owners.Length; i++)
            {
                var entity = owners[i];
                if (!em.Exists(entity))
                {
                    continue;
                }

                var owner = em.GetComponentData<BuilderGroupLightBeamOwner>(entity);
                if (owner.builderId == builderId)
                {
                    em.DestroyEntity(entity);
                }
            }
        }

        /// <summary>
        /// Places one beam per spawn item. Root scale is applied to the local position first, then
        /// root rotation, then root translation. Example: root position (10,0,0), identity
        /// rotation, root scale (2,1,1), item position (1,2,0) gives a scaled position of (2,2,0)
        /// and a world position of (12,2,0).
        /// </summary>
        private void SpawnLayout(
            EntityManager em,
            Entity configEntity,
            in BuilderGroupLightConfig cfg,
            in BuilderGroupLightTemplateData template,
            BuilderGroupLightTemplateRef templateRef,
            NativeArray<BuilderGroupLightSpawnItem> spawnItems)
        {
            // Near-zero root scale axes become 1 and a degenerate root rotation becomes identity.
            // This keeps the composed transforms finite.
            float3 rootScale = SanitizeScale(cfg.rootScaleWs);
            quaternion rootRotation = NormalizeQuaternion(cfg.rootRotationWs);
            float3 rootPosition = cfg.rootPositionWs;

            for (int i = 0; i < spawnItems.Length; i++)
            {
                var item = spawnItems[i];
                float3 scaledLocalPosition = new float3(
                    item.localPosition.x * rootScale.x,
                    item.localPosition.y * rootScale.y,
                    item.localPosition.z * rootScale.z);

                float3 worldPosition = rootPosition + math.mul(rootRotation, scaledLocalPosition);
                // Rotations compose as root times local, so the item's rotation is expressed in
                // the root frame.
                quaternion worldRotation = math.mul(rootRotation, item.localRotation);
                // The world scale is a per-axis product, with no rotation applied to the scale.
                float3 worldScale = new float3(
                    rootScale.x * item.localScale.x,
                    rootScale.y * item.localScale.y,
                    rootScale.z * item.localScale.z);

                var beamEntity = em.CreateEntity();
                FillBeamEntity(em, beamEntity, in template, templateRef, worldPosition, worldRotation, worldScale);

                // Records the item's group identity on the beam, with spawnerId taken from the
                // config's builderId.
                em.AddComponentData(beamEntity, new BeamGroupBinding
                {
                    beamId = item.beamId,
                    spawnerId = cfg.builderId,
                    groupId = item.groupId,
                    groupInstanceId = item.groupInstanceId,
                    beamIndexInGroup = item.beamIndexInGroup,
                    groupType = item.groupType,
                    mirrorAxis = item.mirrorAxis
                });

                // This owner component is what DestroyOwnedBeams and ApplyTemplateToOwnedBeams
                // filter on. It also keeps a back-reference to the config entity.
                em.AddComponentData(beamEntity, new BuilderGroupLightBeamOwner
                {
                    builderId = cfg.builderId,
                    stableKey = item.stableKey,
                    configEntity = configEntity
                });

                // Stores the item's raw local transform, without the root transform applied.
                em.AddComponentData(beamEntity, new BuilderGroupLightBeamLocalTransform
                {
                    localPosition = item.localPosition,
                    localRotation = item.localRotation,
                    localScale = item.localScale
                });
            }
        }

        /// <summary>
        /// Refreshes template-driven components on every live beam whose owner builderId matches.
        /// No entities are created or destroyed here.
        /// </summary>
        private void ApplyTemplateToOwnedBeams(EntityManager em, int builderId, in BuilderGroupLightTemplateData template, BuilderGroupLightTemplateRef templateRef)
        {
            if (m_OwnerQuery.IsEmptyIgnoreFilter)
            {
                return;
            }

            using var owners = m_OwnerQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < owners.Length; i++)
            {
                var entity = owners[i];
                if (!em.Exists(entity))
                {
                    continue;
                }

                var owner = em.GetComponentData<BuilderGroupLightBeamOwner>(entity);
                if (owner.builderId != builderId)
                {
                    continue;
                }

                ApplyTemplateToEntity(em, entity, in template, templateRef);
            }
        }

        /// <summary>
        /// Any axis with a magnitude below 0.0001 becomes 1; other values, including negatives,
        /// pass through. Example: (0, 0.00005, -2) becomes (1, 1, -2).
        /// </summary>
        private static float3 SanitizeScale(float3 s)
        {
            if (math.abs(s.x) < 0.0001f) s.x = 1f;
            if (math.abs(s.y) < 0.0001f) s.y = 1f;
            if (math.abs(s.z) < 0.0001f) s.z = 1f;
            return s;
        }

        /// <summary>
        /// Scales the quaternion to unit length, returning identity when the squared length is at
        /// most 1e-8. Example: (0,0,0,2) has a squared length of 4, so dividing by 2 gives
        /// (0,0,0,1).
        /// </summary>
        private static quaternion NormalizeQuaternion(quaternion q)
        {
            float lenSq = math.lengthsq(q.value);
            if (lenSq <= 1e-8f)
            {
                return quaternion.identity;
            }

            return new quaternion(q.value / math.sqrt(lenSq));
        }

        /// <summary>
        /// Adds the complete beam component set to a new, empty entity. AddComponentData would fail
        /// on an entity that already has one of these components, so this is only for freshly
        /// created beams.
        /// </summary>
        private void FillBeamEntity(
            EntityManager em,
            Entity entity,
            in BuilderGroupLightTemplateData t,
            BuilderGroupLightTemplateRef renderRef,
            float3 pos,
            quaternion rot,
            float3 scale)
        {
            em.AddComponentData(entity, new BeamTag());
            em.AddComponentData(entity, ToStaticVariant(in t));
            em.AddComponentData(entity, ToPhotometry(in t));
            em.AddComponentData(entity, ToCone(in t));
            em.AddComponentData(entity, ToAttenuation(in t));
            em.AddComponentData(entity, ToNoise(in t));
            em.AddComponentData(entity, ToCookieShadow(in t));
            em.AddComponentData(entity, ToFadeAndCulling(in t));
            em.AddComponentData(entity, ToClipping(in t));
            em.AddComponentData(entity, ToOcclusion(in t));
            // The occlusion runtime data starts with no plane.
            em.AddComponentData(entity, new BeamOcclusionRuntimeData
            {
                hasPlane = false,
                planeWs = float4.zero
            });
            em.AddComponentData(entity, ToLod(in t));
            // The cone fields start as neutral values. The geometry distance is clamped to at
            // least 0.001 and the update interval to at least 1. nextUpdateFrame is 0 so the beam
            // is processed immediately.
            em.AddComponentData(entity, new BeamRuntimeState
            {
                coneRadiusEnd = 0f,
                coneAngleRad = 0f,
                maxGeometryDistance = math.max(0.001f, t.fallOffEnd),
                coneApexOffsetZ = 0f,
                coneSlopeCosSin = new float2(1f, 0f),
                attenuationLerpLinearQuad = 1f,
                updateInterval = math.max(1, t.nearUpdateInterval),
                nextUpdateFrame = 0,
                fadeOutFactor = 1f,
                isVisible = true
            });
            // All dirty flags are set so that every derived quantity is computed on the beam's
            // first update.
            em.AddComponentData(entity, new BeamDirtyState { flags = BeamDirtyFlags.All });
            em.AddComponentData(entity, new BeamRenderInstanceData());
            em.AddComponentData(entity, new BeamGpuPayload());
            em.AddBuffer<BeamPropertyCommand>(entity);
            // The scale is sanitized again because an item's local scale can still be zero on an
            // axis after the root scale was sanitized.
            em.AddComponentData(entity, new LocalToWorld { Value = float4x4.TRS(pos, rot, SanitizeScale(scale)) });
            // Each beam gets its own managed render reference, but the mesh and material instances
            // are shared with the template.
            em.AddComponentObject(entity, new BeamRenderReference
            {
                mesh = renderRef.mesh,
                material = renderRef.material,
                subMeshIndex = renderRef.subMeshIndex,
                layer = renderRef.layer
            });
        }

        /// <summary>
        /// Overwrites only the components the entity already has; unlike FillBeamEntity it never
        /// adds any. Missing components are silently skipped.
        /// </summary>
        private void ApplyTemplateToEntity(EntityManager em, Entity entity, in BuilderGroupLightTemplateData t, BuilderGroupLightTemplateRef renderRef)
        {
            if (em.HasComponent<BeamStaticVariant>(entity))
            {
                em.SetComponentData(entity, ToStaticVariant(in t));
            }
            if (em.HasComponent<BeamPhotometry>(entity))
            {
                em.SetComponentData(entity, ToPhotometry(in t));
            }
            if (em.HasComponent<BeamCone>(entity))
            {
                em.SetComponentData(entity, ToCone(in t));
            }
            if (em.HasComponent<BeamAttenuationData>(entity))
            {
                em.SetComponentData(entity, ToAttenuation(in t));
            }
            if (em.HasComponent<BeamNoiseData>(entity))
            {
                em.SetComponentData(entity, ToNoise(in t));
            }
            if (em.HasComponent<BeamCookieShadowData>(entity))
            {
                em.SetComponentData(entity, ToCookieShadow(in t));
            }
            if (em.HasComponent<BeamFadeAndCulling>(entity))
            {
                em.SetComponentData(entity, ToFadeAndCulling(in t));
            }
            if (em.HasComponent<BeamClippingData>(entity))
            {
                em.SetComponentData(entity, ToClipping(in t));
            }
            if (em.HasComponent<BeamOcclusionData>(entity))
            {
                em.SetComponentData(entity, ToOcclusion(in t));
            }
            if (em.HasComponent<BeamLodPolicy>(entity))
            {
                em.SetComponentData(entity, ToLod(in t));
            }

            // Only the template-derived runtime fields are rewritten; the cone and visibility
            // fields are kept. Resetting nextUpdateFrame to 0 forces an update soon.
            if (em.HasComponent<BeamRuntimeState>(entity))
            {
                var runtime = em.GetComponentData<BeamRuntimeState>(entity);
                runtime.maxGeometryDistance = math.max(0.001f, t.fallOffEnd);
                runtime.updateInterval = math.max(1, t.nearUpdateInterval);
                runtime.nextUpdateFrame = 0;
                em.SetComponentData(entity, runtime);
            }

            // The occlusion plane is cleared only when raycast occlusion is disabled; with it
            // enabled, the existing plane is kept.
            if (em.HasComponent<BeamOcclusionRuntimeData>(entity) && !t.enableRaycastOcclusion)
            {
                em.SetComponentData(entity, new BeamOcclusionRuntimeData
                {
                    hasPlane = false,
                    planeWs = float4.zero
                });
            }

            // The managed component is a reference type, so changing its fields updates the stored
            // object without a Set call.
            if (em.HasComponent<BeamRenderReference>(entity))
            {
                var refComponent = em.GetComponentObject<BeamRenderReference>(entity);
                if (refComponent != null)
                {
                    refComponent.mesh = renderRef.mesh;
                    refComponent.material = renderRef.material;
                    refComponent.subMeshIndex = renderRef.subMeshIndex;
                    refComponent.layer = renderRef.layer;
                }
            }

            if (em.HasComponent<BeamDirtyState>(entity))
            {
                var dirty = em.GetComponentData<BeamDirtyState>(entity);
                // OR-ing with All marks everything dirty while keeping any other bits already set.
                dirty.flags |= BeamDirtyFlags.All;
                em.SetComponentData(entity, dirty);
            }
        }

        private static BeamStaticVariant ToStaticVariant(in BuilderGroupLightTemplateData t)
        {
            return new BeamStaticVariant
            {
                dimensions = t.dimensions,
                meshType = t.meshType,
                shaderAccuracy = t.shaderAccuracy,
                blendingMode = t.blendingMode,
                colorMode = t.colorMode,
                noiseMode = t.noiseMode,
                geomCap = t.geomCap,
                geomSides = t.geomSides,
                geomSegments = t.geomSegments
            };
        }

        /// <summary>
        /// Copies the colour and intensity fields unchanged; no clamping is done here.
        /// </summary>
        private static BeamPhotometry ToPhotometry(in BuilderGroupLightTemplateData t)
        {
            return new BeamPhotometry
            {
                colorFlatLinear = t.colorFlatLinear,
                gradientColor0 = t.gradientColor0,
                gradientColor1 = t.gradientColor1,
                gradientColor2 = t.gradientColor2,
                gradientColor3 = t.gradientColor3,
                intensityInside = t.intensityInside,
                intensityOutside = t.intensityOutside,
                intensityMultiplier = t.intensityMultiplier,
                intensityFromAttachedLight = t.intensityFromAttachedLight,
                colorFromAttachedLight = t.colorFromAttachedLight,
                intensityAdvanced = t.intensityAdvanced
            };
        }

        /// <summary>
        /// A zero skewing vector falls back to +Z through normalizesafe; other vectors are
        /// normalized to unit length.
        /// </summary>
        private static BeamCone ToCone(in BuilderGroupLightTemplateData t)
        {
            return new BeamCone
            {
                spotAngleFromAttachedLight = t.spotAngleFromAttachedLight,
                spotAngleDeg = t.spotAngleDeg,
                coneRadiusStart = t.coneRadiusStart,
                fallOffStart = t.fallOffStart,
                fallOffEnd = t.fallOffEnd,
                cameraClippingDistance = t.cameraClippingDistance,
                tiltFactor = t.tiltFactor,
                skewingForward = math.normalizesafe(t.skewingForward, new float3(0, 0, 1))
            };
        }

        private static BeamAttenuationData ToAttenuation(in BuilderGroupLightTemplateData t)
        {
            return new BeamAttenuationData
            {
                attenuation = t.attenuation,
                attenuationBlend = t.attenuationBlend,
                fresnelPow = t.fresnelPow,
                glareFrontal = t.glareFrontal,
                glareBehind = t.glareBehind,
                depthBlendDistance = t.depthBlendDistance
            };
        }

        private static BeamNoiseData ToNoise(in BuilderGroupLightTemplateData t)
        {
            return new BeamNoiseData
            {
                noiseMode = t.noiseMode,
                noiseIntensity = t.noiseIntensity,
                noiseScaleUseGlobal = t.noiseScaleUseGlobal,
                noiseScaleLocal = t.noiseScaleLocal,
                noiseVelocityUseGlobal = t.noiseVelocityUseGlobal,
                noiseVelocityLocal = t.noiseVelocityLocal
            };
        }

        private static BeamCookieShadowData ToCookieShadow(in BuilderGroupLightTemplateData t)
        {
            return new BeamCookieShadowData
            {
                enableCookie = t.enableCookie,
                cookieTiling = t.cookieTiling,
                cookieStrength = t.cookieStrength,
                shadowFactor = t.shadowFactor
            };
        }

        private static BeamFadeAndCulling ToFadeAndCulling(in BuilderGroupLightTemplateData t)
        {
            return new BeamFadeAndCulling
            {
                enableFrustumCulling = t.enableFrustumCulling,
                fadeOutBegin = t.fadeOutBegin,
                fadeOutEnd = t.fadeOutEnd
            };
        }

        private static BeamClippingData ToClipping(in BuilderGroupLightTemplateData t)
        {
            return new BeamClippingData
            {
                enableAdditionalClippingPlane = t.enableAdditionalClippingPlane,
                additionalClippingPlaneWs = t.additionalClippingPlaneWs
            };
        }

        /// <summary>
        /// The fade distance is clamped to at least 0, and the update interval to at least one
        /// frame.
        /// </summary>
        private static BeamOcclusionData ToOcclusion(in BuilderGroupLightTemplateData t)
        {
            return new BeamOcclusionData
            {
                enabled = t.enableRaycastOcclusion,
                layerMask = t.occlusionLayerMask,
                considerTriggers = t.occlusionConsiderTriggers,
                planeAlignment = t.occlusionPlaneAlignment,
                planeOffset = t.occlusionPlaneOffset,
                fadeDistanceToSurface = math.max(0f, t.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, t.occlusionUpdateEveryNFrames)
            };
        }

        /// <summary>
        /// Each interval is clamped to at least 1. Each distance is raised to at least the raw
        /// value of the previous tier. Example: near 5, mid 3, far 8 gives 5, 5, 8.
        /// </summary>
        private static BeamLodPolicy ToLod(in BuilderGroupLightTemplateData t)
        {
            return new BeamLodPolicy
            {
                nearUpdateInterval = math.max(1, t.nearUpdateInterval),
                midUpdateInterval = math.max(1, t.midUpdateInterval),
                farUpdateInterval = math.max(1, t.farUpdateInterval),
                nearDistance = math.max(0f, t.nearDistance),
                midDistance = math.max(t.nearDistance, t.midDistance),
                farDistance = math.max(t.midDistance, t.farDistance)
            };
        }
    }
}
