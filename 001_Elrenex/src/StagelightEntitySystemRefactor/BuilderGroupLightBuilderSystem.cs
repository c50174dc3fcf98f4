/*
 * Builds volumetric beam entities from dirty builder-group light configuration entities during the
 * simulation group, and pushes template changes into beams that already exist. When a config's
 * layout is dirty, its old beams (matched by builderId) are destroyed, new beams are spawned from
 * its spawn buffer and template, and both dirty flags are cleared. When only the template is dirty
 * and source-prefab sync is on, the existing beams' template-derived components are rewritten
 * instead. Both paths first prepare the template material, then refresh one shared
 * render-prototype entity with the template's mesh, material and sub-mesh.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;
using Elrenex.Features.Client.StageLight;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial class BuilderGroupLightBuilderSystem : SystemBase
    {
        /// <summary>
        /// Written into BeamGroupBinding.groupType for beams whose resolved light type is not
        /// MultiBeam, through ToBeamGroupTypeValue.
        /// </summary>
        const int VlbeFormationLightGroupValue = 1;
        /// <summary>
        /// Written into BeamGroupBinding.groupType for MultiBeam beams, through
        /// ToBeamGroupTypeValue.
        /// </summary>
        const int VlbePivotLightGroupValue = 2;

        // Android cap for beam count per light.
        private const bool EnableAndroidBeamCountCap = true;
        private const int AndroidMaxBeamCountPerLight = 5;

        /// <summary>
        /// Matches config entities that carry the config, the template data, the managed template
        /// reference and the spawn-item buffer; OnUpdate iterates only these.
        /// </summary>
        EntityQuery m_ConfigQuery;
        /// <summary>
        /// Matches every beam that carries an owner component, whichever config it belongs to;
        /// callers filter the results by builderId.
        /// </summary>
        EntityQuery m_OwnerQuery;

        private int m_LastMissingTemplateLogFrame = -1024;

        [Preserve]
        protected override void OnCreate()
        {
            // A config needs all four components to be processed, so one without a spawn buffer or
            // template reference is never seen by this system.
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

            m_OwnerQuery = GetEntityQuery(new[]
            {
                ComponentType.ReadOnly<BuilderGroupLightBeamOwner>()
            });
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Returns early when no config exists, so no temporary array is allocated.
            if (m_ConfigQuery.IsEmptyIgnoreFilter)
                return;

            // Configs are copied into a temporary array up front, because the loop makes
            // structural changes (creating and destroying entities) that would invalidate a live
            // query iteration.
            EntityManager entityManager = EntityManager;

            using NativeArray<Entity> configs = m_ConfigQuery.ToEntityArray(Allocator.Temp);

            for (int i = 0; i < configs.Length; i++)
            {
                Entity configEntity = configs[i];

                // Skips configs that no longer exist.
                if (!entityManager.Exists(configEntity))
                    continue;

                BuilderGroupLightConfig cfg = entityManager.GetComponentData<BuilderGroupLightConfig>(configEntity);

                // A layout rebuild also applies the current template, so it is handled ahead of
                // the template-only path and clears both flags.
                bool rebuild = cfg.layoutDirty != 0;
                // A dirty template alone is not enough: existing beams are updated in place only
                // when syncFromSourcePrefab is non-zero, and otherwise templateDirty stays set
                // until the next rebuild clears it.
                bool templateOnly =
                    cfg.templateDirty != 0 &&
                    cfg.syncFromSourcePrefab != 0;

                if (!rebuild && !templateOnly)
                    continue;

                if (!entityManager.HasComponent<BuilderGroupLightTemplateData>(configEntity) ||
                    !entityManager.HasComponent<BuilderGroupLightTemplateRef>(configEntity))
                    continue;

                BuilderGroupLightTemplateData template =
                    entityManager.GetComponentData<BuilderGroupLightTemplateData>(configEntity);

                BuilderGroupLightTemplateRef templateRef =
                    entityManager.GetComponentObject<BuilderGroupLightTemplateRef>(configEntity);

                // A missing mesh or material skips the config without clearing its dirty flags, so
                // the same config is tried again on the next update.
                if (templateRef == null ||
                    templateRef.mesh == null ||
                    templateRef.material == null)
                {
                    MaybeLogMissingTemplateResources(configEntity, cfg, templateRef);
                    continue;
                }

                // These calls change the material object held by the template reference, and every
                // beam's render reference points to that same material, so the blending mode,
                // quality settings and instancing apply to all of them.
                VolumetricLightBeamEntity.VolumeLightBeamMaterialUtils.ApplyBlendingMode(
                    templateRef.material,
                    template.blendingMode);

                VolumetricLightBeamEntity.VolumeLightBeamMaterialUtils.ApplyRuntimeQuality(
                    templateRef.material);

                // Turns on GPU instancing on the shared material so the many beams that use it can
                // be drawn instanced.
                templateRef.material.enableInstancing = true;

                if (rebuild)
                {
                    // The spawn items are copied out of the dynamic buffer before any entity is
                    // created or destroyed, because those structural changes invalidate the
                    // DynamicBuffer handle.
                    DynamicBuffer<BuilderGroupLightSpawnItem> spawnBuffer =
                        entityManager.GetBuffer<BuilderGroupLightSpawnItem>(configEntity, false);

                    NativeArray<BuilderGroupLightSpawnItem> spawnItems =
                        new NativeArray<BuilderGroupLightSpawnItem>(spawnBuffer.Length, Allocator.Temp);

                    try
                    {
                        for (int s = 0; s < spawnBuffer.Length; s++)
                            spawnItems[s] = spawnBuffer[s];

                        // Old beams must be destroyed before spawning; otherwise each rebuild
                        // would add a second set of beams. Beams are matched by builderId only, so
                        // two configs that share an id remove each other's beams.
                        DestroyOwnedBeams(entityManager, cfg.builderId);
                        SpawnLayout(entityManager, configEntity, cfg, template, templateRef, spawnItems);

                        // The prototype is published only after the beams exist, so it describes
                        // the same mesh and material that the new beams reference.
                        PublishRenderPrototype(entityManager, templateRef);

                        // The flags are cleared only after spawning succeeds. If an exception is
                        // thrown, they stay set and the finally block still releases the temporary
                        // array.
                        cfg.layoutDirty = 0;
                        cfg.templateDirty = 0;
                        entityManager.SetComponentData(configEntity, cfg);
                    }
                    finally
                    {
                        if (spawnItems.IsCreated)
                            spawnItems.Dispose();
                    }

                    continue;
                }

                if (templateOnly)
                {
                    // The template-only path reuses the existing beams and their bindings, so beam
                    // ids and group indices stay as the last rebuild left them.
                    ApplyTemplateToOwnedBeams(entityManager, cfg, template, templateRef);
                    PublishRenderPrototype(entityManager, templateRef);

                    cfg.templateDirty = 0;
                    entityManager.SetComponentData(configEntity, cfg);
                }
            }
        }

        private void MaybeLogMissingTemplateResources(
            Entity configEntity,
            in BuilderGroupLightConfig cfg,
            BuilderGroupLightTemplateRef templateRef)
        {
        }

        /// <summary>
        /// Keeps one managed BeamRenderPrototypeState entity. It is created on first use, and
        /// afterwards updated only when the mesh, material or sub-mesh changes or it is not yet
        /// valid. Each real change increments version, so readers can tell a new prototype by
        /// comparing versions.
        /// </summary>
        private static void PublishRenderPrototype(
            EntityManager em,
            BuilderGroupLightTemplateRef templateRef)
        {
            if (templateRef == null ||
                templateRef.mesh == null ||
                templateRef.material == null)
                return;

            using EntityQuery q = em.CreateEntityQuery(new[]
            {
                ComponentType.ReadWrite<BeamRenderPrototypeState>()
            });

            Entity protoEntity;

            if (q.IsEmptyIgnoreFilter)
            {
                protoEntity = em.CreateEntity();
                em.AddComponentObject(protoEntity, new BeamRenderPrototypeState());
            }
            else
            {
                // GetSingletonEntity expects exactly one matching entity, so this method must stay
                // the only place that creates the prototype.
                protoEntity = q.GetSingletonEntity();
            }

            BeamRenderPrototypeState proto =
                em.GetComponentObject<BeamRenderPrototypeState>(protoEntity);

            // Clamps the sub-mesh index into the mesh's range. Example: index 5 with 3 sub-meshes
            // gives 2; a mesh reporting 0 sub-meshes gives max(0, -1) = 0, so the index is 0.
            int subMeshIndex =
                templateRef.mesh != null
                    ? Mathf.Clamp(templateRef.subMeshIndex, 0, Mathf.Max(0, templateRef.mesh.subMeshCount - 1))
                    : 0;

            // When nothing differs, version is left unchanged and readers see no new prototype.
            bool changed =
                proto.mesh != templateRef.mesh ||
                proto.material != templateRef.material ||
                proto.subMeshIndex != subMeshIndex ||
                !proto.valid;

            if (!changed)
                return;

            proto.mesh = templateRef.mesh;
            proto.material = templateRef.material;
            proto.subMeshIndex = subMeshIndex;
            proto.valid = true;
            proto.version++;
        }

        /// <summary>
        /// Scans all owned beams and destroys those whose owner builderId matches. Entities already
        /// gone are skipped, since the array is a snapshot taken before any destruction.
        /// </summary>
        private void DestroyOwnedBeams(EntityManager em, int builderId)
        {
            if (m_OwnerQuery.IsEmptyIgnoreFilter)
                return;

            using NativeArray<Entity> beams = m_OwnerQuery.ToEntityArray(Allocator.Temp);

            for (int i = 0; i < beams.Length; i++)
            {
                Entity e = beams[i];

                if (!em.Exists(e))
                    continue;

                BuilderGroupLightBeamOwner owner = em.GetComponentData<BuilderGroupLightBeamOwner>(e);

                if (owner.builderId != builderId)
                    continue;

                em.DestroyEntity(e);
            }
        }

        /// <summary>
        /// Expands each spawn item into max(1, beamCount) beam entities and gives every beam a full
        /// component set plus bindings. beamEntityId restarts at 0 on each rebuild and counts
        /// through every beam of the layout. beamIndexInGroup restarts whenever an item's groupHash
        /// differs from the item just before it, so group order depends on items with the same hash
        /// being adjacent.
        /// </summary>
        private void SpawnLayout(
            EntityManager em,
            Entity configEntity,
            in BuilderGroupLightConfig cfg,
            in BuilderGroupLightTemplateData template,
            BuilderGroupLightTemplateRef templateRef,
            NativeArray<BuilderGroupLightSpawnItem> spawnItems)
        {
            int beamEntityId = 0;

            // The initial value only marks that no group has been seen yet. If the first item's
            // hash is int.MinValue, no reset happens, but the counter is already 0.
            int currentGroupHash = int.MinValue;
            int beamIndexInGroup = 0;

            for (int i = 0; i < spawnItems.Length; i++)
            {
                BuilderGroupLightSpawnItem item = spawnItems[i];

                // Example with hashes A, A, B, A and beam counts 2, 1, 1, 1: the beams get group
                // indices 0, 1, 2, then 0, then 0 again, because the last A item does not follow
                // an A item.
                if (item.groupHash != currentGroupHash)
                {
                    currentGroupHash = item.groupHash;
                    beamIndexInGroup = 0;
                }

                // The resolved count decides both how many beams this item spawns and its light
                // type. A count of 0 or below becomes one SingleBeam beam; 3 becomes three
                // MultiBeam beams.
                int resolvedBeamCount = ResolvePlatformBeamCount(item.beamCount);
                StageLightLightType resolvedTypeLight = ResolveLightType(resolvedBeamCount);

                // Every beam of one item shares its position, rotation, scale and shape, and the
                // beams differ only in beamInstanceIndex and the running indices.
                for (int beamInstanceIndex = 0; beamInstanceIndex < resolvedBeamCount; beamInstanceIndex++)
                {
                    Entity beam = em.CreateEntity();

                    FillBeamEntity(
                        em,
                        beam,
                        cfg,
                        template,
                        templateRef,
                        item.position,
                        item.rotation,
                        item.scale,
                        item.shape);

                    // The counters are read before they are incremented, so the first beam of the
                    // layout gets beamEntityId 0 and the first beam of a group gets
                    // beamIndexInGroup 0.
                    int beamIndexForBinding = beamIndexInGroup;
                    beamIndexInGroup++;

                    int beamEntityIdForBinding = beamEntityId;
                    beamEntityId++;

                    em.AddComponentData(beam, new BuilderGroupLightBinding
                    {
                        builderId = cfg.builderId,
                        beamEntityId = beamEntityIdForBinding,
                        beamInstanceIndex = beamInstanceIndex,
                        beamIndexInGroup = beamIndexForBinding,
                        sequenceIndex = item.sequenceIndex,
                        layerIndex = item.layerIndex,
                        componentIndex = item.componentIndex,
                        groupIndex = item.groupIndex,
                        lightIndex = item.lightIndex,
                        layerId = item.layerId,
                        layerType = item.layerType,
                        componentId = item.componentId,
                        componentType = item.componentType,
                        groupId = item.groupId,
                        lightId = item.lightId,
                        layerHash = item.layerHash,
                        componentHash = item.componentHash,
                        groupHash = item.groupHash,
                        groupIdHash = item.groupIdHash,
                        lightHash = item.lightHash,
                        beamCount = resolvedBeamCount,
                        typeLight = resolvedTypeLight,
                        shape = item.shape,
                        stableKey = item.stableKey
                    });

                    // groupId and groupInstanceId both carry the item's groupHash, so beams in the
                    // same hash group share both values.
                    BeamGroupBinding groupBinding = new BeamGroupBinding
                    {
                        beamId = beamEntityIdForBinding,
                        spawnerId = cfg.builderId,
                        groupId = item.groupHash,
                        groupInstanceId = item.groupHash,
                        beamIndexInGroup = beamIndexForBinding
                    };

                    // groupType is set through an integer because this code selects its value by
                    // the numeric constants: 2 for MultiBeam and 1 otherwise.
                    SetEnumFromInt(ref groupBinding.groupType, ToBeamGroupTypeValue(resolvedTypeLight));
                    em.AddComponentData(beam, groupBinding);

                    // The owner component is what DestroyOwnedBeams and ApplyTemplateToOwnedBeams
                    // filter on. It also records the config entity and the item's stableKey.
                    em.AddComponentData(beam, new BuilderGroupLightBeamOwner
                    {
                        builderId = cfg.builderId,
                        stableKey = item.stableKey,
                        configEntity = configEntity
                    });

                    // Keeps the unsanitized layout transform beside LocalToWorld, which is built
                    // from a normalized rotation and a repaired scale.
                    em.AddComponentData(beam, new BuilderGroupLightBeamWorldTransform
                    {
                        position = item.position,
                        rotation = item.rotation,
                        scale = item.scale
                    });
                }
            }
        }

        /// <summary>
        /// Raises any count below 1 to 1, so every spawn item yields at least one beam.
        /// </summary>
        private static int ResolvePlatformBeamCount(int layoutBeamCount)
        {
            return math.max(1, layoutBeamCount);
        }

        /// <summary>
        /// One beam means SingleBeam; two or more mean MultiBeam.
        /// </summary>
        private static StageLightLightType ResolveLightType(int beamCount)
        {
            return beamCount <= 1
                ? StageLightLightType.SingleBeam
                : StageLightLightType.MultiBeam;
        }

        /// <summary>
        /// Rewrites template-derived data on every existing beam whose owner builderId matches the
        /// config, without creating or destroying entities.
        /// </summary>
        private void ApplyTemplateToOwnedBeams(
            EntityManager em,
            in BuilderGroupLightConfig cfg,
            in BuilderGroupLightTemplateData template,
            BuilderGroupLightTemplateRef templateRef)
        {
            if (m_OwnerQuery.IsEmptyIgnoreFilter)
                return;

            using NativeArray<Entity> beams = m_OwnerQuery.ToEntityArray(Allocator.Temp);

            int updated = 0;

            for (int i = 0; i < beams.Length; i++)
            {
                Entity beam = beams[i];

                if (!em.Exists(beam))
                    continue;

                BuilderGroupLightBeamOwner owner = em.GetComponentData<BuilderGroupLightBeamOwner>(beam);

                if (owner.builderId != cfg.builderId)
                    continue;

                ApplyTemplateToEntity(
                    em,
                    beam,
                    cfg,
                    template,
                    templateRef);

                updated++;
            }
        }

        /// <summary>
        /// Adds the beam's whole component set to a new entity. It converts the template into its
        /// parts and sets up the starting runtime, visibility, dirty, shape and render data, then
        /// builds the world matrix.
        /// </summary>
        private void FillBeamEntity(
            EntityManager em,
            Entity entity,
            in BuilderGroupLightConfig cfg,
            in BuilderGroupLightTemplateData t,
            BuilderGroupLightTemplateRef renderRef,
            float3 pos,
            quaternion rot,
            float3 scale,
            StageLightBeamShape shape)
        {
            em.AddComponentData(entity, new BeamTag());
            em.AddComponentData(entity, ToStaticVariant(t));
            em.AddComponentData(entity, ToPhotometry(t));
            em.AddComponentData(entity, ToCone(t));
            em.AddComponentData(entity, ToAttenuation(t));
            em.AddComponentData(entity, ToNoise(t));
            em.AddComponentData(entity, ToCookieShadow(t));
            em.AddComponentData(entity, ToFadeAndCulling(t));
            em.AddComponentData(entity, ToClipping(t));
            em.AddComponentData(entity, ToOcclusion(t));

            // Occlusion starts with no plane and a zero plane vector.
            em.AddComponentData(entity, new BeamOcclusionRuntimeData
            {
                hasPlane = false,
                planeWs = float4.zero
            });

            em.AddComponentData(entity, ToLod(t));

            // Cone values start at zero with a slope of (1, 0). The geometry distance is at least
            // 0.001, so a fallOffEnd of 0 gives 0.001, and an update interval of 0 or below
            // becomes 1.
            em.AddComponentData(entity, new BeamRuntimeState
            {
                coneRadiusEnd = 0.0f,
                coneAngleRad = 0.0f,
                maxGeometryDistance = math.max(0.001f, t.fallOffEnd),
                coneApexOffsetZ = 0.0f,
                coneSlopeCosSin = new float2(1.0f, 0.0f),
                attenuationLerpLinearQuad = 1.0f,
                updateInterval = math.max(1, t.nearUpdateInterval),
                nextUpdateFrame = 0,
                fadeOutFactor = 1.0f,
                isVisible = true
            });

            // Starting visibility follows activeAllLightsAfterBuilder: any non-zero value makes
            // the beam visible, and 0 hides it. The same value is stored as the default.
            em.AddComponentData(entity, new BeamEffectVisibilityState
            {
                effectVisible = GetInitialEffectVisible(cfg),
                defaultEffectVisible = GetInitialEffectVisible(cfg),
                cpuVisibilityBypassed = cfg.bypassCpuVisibility
            });

            em.AddComponentData(entity, CreateDefaultStageLightGpuEffect(shape));

            // A new beam starts with every dirty flag set.
            em.AddComponentData(entity, new BeamDirtyState
            {
                flags = BeamDirtyFlags.All
            });

            em.AddComponentData(entity, new BeamRenderInstanceData());
            em.AddComponentData(entity, new BeamGpuPayload());

            // The shape component is zero-initialized, and its shapeType is set through
            // SetEnumFromInt to the enum value that equals 0.
            BeamShapeRuntime beamShape = default;
            SetEnumFromInt(ref beamShape.shapeType, 0);
            em.AddComponentData(entity, beamShape);

            em.AddBuffer<BeamPropertyCommand>(entity);

            // Example: rotation (0,0,0,2) becomes identity after normalizing, and scale (2, 0, -1)
            // becomes (2, 1, -1). Only near-zero axes are replaced, and negative axes are kept.
            em.AddComponentData(entity, new LocalToWorld
            {
                Value = float4x4.TRS(
                    pos,
                    NormalizeQuaternion(rot),
                    SanitizeScale(scale))
            });

            // The managed render reference holds the same mesh and material objects as the
            // template reference, and copies its sub-mesh index and layer.
            BeamRenderReference renderReference =
                new BeamRenderReference
                {
                    mesh = renderRef.mesh,
                    material = renderRef.material,
                    subMeshIndex = renderRef.subMeshIndex,
                    layer = renderRef.layer
                };

            em.AddComponentObject(entity, renderReference);
        }

        /// <summary>
        /// Updates one beam in place. Template-derived components are overwritten only if the beam
        /// already has them. Visibility and the GPU effect data are added when missing. Runtime
        /// state keeps its cone values and resets only the distance, the interval and
        /// nextUpdateFrame. Finally every dirty flag is set.
        /// </summary>
        private void ApplyTemplateToEntity(
            EntityManager em,
            Entity entity,
            in BuilderGroupLightConfig cfg,
            in BuilderGroupLightTemplateData t,
            BuilderGroupLightTemplateRef renderRef)
        {
            if (em.HasComponent<BeamStaticVariant>(entity))
                em.SetComponentData(entity, ToStaticVariant(t));

            if (em.HasComponent<BeamPhotometry>(entity))
                em.SetComponentData(entity, ToPhotometry(t));

            if (em.HasComponent<BeamCone>(entity))
                em.SetComponentData(entity, ToCone(t));

            if (em.HasComponent<BeamAttenuationData>(entity))
                em.SetComponentData(entity, ToAttenuation(t));

            if (em.HasComponent<BeamNoiseData>(entity))
                em.SetComponentData(entity, ToNoise(t));

            if (em.HasComponent<BeamCookieShadowData>(entity))
                em.SetComponentData(entity, ToCookieShadow(t));

            if (em.HasComponent<BeamFadeAndCulling>(entity))
                em.SetComponentData(entity, ToFadeAndCulling(t));

            if (em.HasComponent<BeamClippingData>(entity))
                em.SetComponentData(entity, ToClipping(t));

            if (em.HasComponent<BeamOcclusionData>(entity))
                em.SetComponentData(entity, ToOcclusion(t));

            if (em.HasComponent<BeamLodPolicy>(entity))
                em.SetComponentData(entity, ToLod(t));

            if (em.HasComponent<BeamRuntimeState>(entity))
            {
                BeamRuntimeState rt = em.GetComponentData<BeamRuntimeState>(entity);

                rt.maxGeometryDistance = math.max(0.001f, t.fallOffEnd);
                rt.updateInterval = math.max(1, t.nearUpdateInterval);
                rt.nextUpdateFrame = 0;

                em.SetComponentData(entity, rt);
            }

            // Either way the visibility is set back to the config's starting value, so a template
            // update replaces any visibility the beam had before.
            if (!em.HasComponent<BeamEffectVisibilityState>(entity))
            {
                em.AddComponentData(entity, new BeamEffectVisibilityState
                {
                    effectVisible = GetInitialEffectVisible(cfg),
                    defaultEffectVisible = GetInitialEffectVisible(cfg),
                    cpuVisibilityBypassed = cfg.bypassCpuVisibility
                });
            }
            else
            {
                BeamEffectVisibilityState visibility = em.GetComponentData<BeamEffectVisibilityState>(entity);

                visibility.effectVisible = GetInitialEffectVisible(cfg);
                visibility.defaultEffectVisible = GetInitialEffectVisible(cfg);
                visibility.cpuVisibilityBypassed = cfg.bypassCpuVisibility;

                em.SetComponentData(entity, visibility);
            }

            // The GPU effect data is added only when the beam lacks it. The shape comes from a
            // StageLightBeamBinding if there is one and is Unknown otherwise. Existing effect data
            // is left untouched.
            if (!em.HasComponent<BeamStageLightGpuEffectData>(entity))
            {
                StageLightBeamShape shape =
                    em.HasComponent<StageLightBeamBinding>(entity)
                        ? em.GetComponentData<StageLightBeamBinding>(entity).shape
                        : StageLightBeamShape.Unknown;

                em.AddComponentData(entity, CreateDefaultStageLightGpuEffect(shape));
            }

            // The occlusion plane is cleared only when occlusion is now disabled. With occlusion
            // enabled, the current plane is kept.
            if (em.HasComponent<BeamOcclusionRuntimeData>(entity) &&
                !t.enableRaycastOcclusion)
            {
                em.SetComponentData(entity, new BeamOcclusionRuntimeData
                {
                    hasPlane = false,
                    planeWs = float4.zero
                });
            }

            if (em.HasComponent<BeamRenderReference>(entity))
            {
                BeamRenderReference renderReference =
                    em.GetComponentObject<BeamRenderReference>(entity);

                // The sub-mesh index is copied from the template reference without clamping,
                // unlike the value stored in the render prototype.
                if (renderReference != null)
                {
                    renderReference.mesh = renderRef.mesh;
                    renderReference.material = renderRef.material;
                    renderReference.subMeshIndex = renderRef.subMeshIndex;
                    renderReference.layer = renderRef.layer;
                }
            }

            // Flags are ORed rather than replaced, so all flags end up set and none already set
            // are lost.
            if (em.HasComponent<BeamDirtyState>(entity))
            {
                BeamDirtyState dirty = em.GetComponentData<BeamDirtyState>(entity);
                dirty.flags |= BeamDirtyFlags.All;
                em.SetComponentData(entity, dirty);
            }
        }

        private static int ToBeamGroupTypeValue(StageLightLightType typeLight)
        {
            return typeLight == StageLightLightType.MultiBeam
                ? VlbePivotLightGroupValue
                : VlbeFormationLightGroupValue;
        }

        /// <summary>
        /// Turns the config's setting into a 0/1 byte: for example 0 gives 0, and 1 or 7 give 1.
        /// </summary>
        private static byte GetInitialEffectVisible(in BuilderGroupLightConfig cfg)
        {
            return cfg.activeAllLightsAfterBuilder == 0
                ? (byte)0
                : (byte)1;
        }

        /// <summary>
        /// Sets any enum field from an integer through Enum.ToObject, which boxes the result; the
        /// struct constraint keeps this to enum value types.
        /// </summary>
        private static void SetEnumFromInt<TEnum>(ref TEnum target, int value)
            where TEnum : struct, Enum
        {
            target = (TEnum)Enum.ToObject(typeof(TEnum), value);
        }

        /// <summary>
        /// Replaces each axis whose magnitude is below 0.0001 with 1, so a collapsed axis cannot
        /// make the matrix singular. Example: (3, 0.00005, -2) becomes (3, 1, -2).
        /// </summary>
        private static float3 SanitizeScale(float3 scale)
        {
            if (math.abs(scale.x) < 0.0001f) scale.x = 1.0f;
            if (math.abs(scale.y) < 0.0001f) scale.y = 1.0f;
            if (math.abs(scale.z) < 0.0001f) scale.z = 1.0f;
            return scale;
        }

        /// <summary>
        /// Scales the quaternion to unit length. If its squared length is 1e-8 or less, it returns
        /// identity instead of dividing by a near-zero length. Example: (0, 0, 0, 2) has squared
        /// length 4, so it becomes (0, 0, 0, 1).
        /// </summary>
        private static quaternion NormalizeQuaternion(quaternion q)
        {
            float4 v = q.value;
            float lenSq = math.lengthsq(v);

            if (lenSq <= 1e-8f)
                return quaternion.identity;

            return new quaternion(v / math.sqrt(lenSq));
        }

        /// <summary>
        /// Returns the zero-initialized effect data for every shape.
        /// </summary>
        private static BeamStageLightGpuEffectData CreateDefaultStageLightGpuEffect(StageLightBeamShape shape)
        {
            return default;
        }

        /// <summary>
        /// Writes one log line with the config's versions, dirty flags and the template's cone and
        /// geometry values, but only when debugLogConeRadius is non-zero. The count part is left
        /// out for any negative count, the default being -1.
        /// </summary>
        private static void DebugLogConeRadius(
            string stage,
            in BuilderGroupLightConfig cfg,
            in BuilderGroupLightTemplateData data,
            int count = -1)
        {
            if (cfg.debugLogConeRadius == 0)
                return;

            string countText = (count >= 0) ? $" count={count}" : string.Empty;

            Debug.Log(
                $"[VLBE/BuilderGroupLight][ConeRadius] {stage} | " +
                $"builderId={cfg.builderId} layoutVersion={cfg.layoutVersion} templateVersion={cfg.templateVersion} " +
                $"layoutDirty={cfg.layoutDirty} templateDirty={cfg.templateDirty}{countText} " +
                $"coneRadiusStart={data.coneRadiusStart} spotAngleDeg={data.spotAngleDeg} " +
                $"fallOffEnd={data.fallOffEnd} geomCap={data.geomCap} geomSides={data.geomSides} " +
                $"geomSegments={data.geomSegments}");
        }

        /// <summary>
        /// Copies the template's render variant and geometry settings as they are, without range
        /// checks.
        /// </summary>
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
        /// Copies the cone settings. skewingForward is normalized, and a zero-length vector becomes
        /// (0, 0, 1).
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
                skewingForward = math.normalizesafe(t.skewingForward, new float3(0.0f, 0.0f, 1.0f))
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
        /// Clamps the fade distance to 0 or more and the update period to at least 1, so a value of
        /// 0 means every frame.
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
                fadeDistanceToSurface = math.max(0.0f, t.occlusionFadeDistanceToSurface),
                updateEveryNFrames = math.max(1, t.occlusionUpdateEveryNFrames)
            };
        }

        /// <summary>
        /// Every interval is at least 1 and nearDistance is at least 0. Each later distance is
        /// raised to at least the raw value of the one before it. Example: near 10, mid 4, far 25
        /// gives 10, 10, 25.
        /// </summary>
        private static BeamLodPolicy ToLod(in BuilderGroupLightTemplateData t)
        {
            return new BeamLodPolicy
            {
                nearUpdateInterval = math.max(1, t.nearUpdateInterval),
                midUpdateInterval = math.max(1, t.midUpdateInterval),
                farUpdateInterval = math.max(1, t.farUpdateInterval),
                nearDistance = math.max(0.0f, t.nearDistance),
                midDistance = math.max(t.nearDistance, t.midDistance),
                farDistance = math.max(t.midDistance, t.farDistance)
            };
        }
    }
}
