/*
 * Builds a flat catalog of stage-light beams on one catalog entity, organised as layers, groups,
 * lights and beams. Each update it counts beam entities and hashes the builder configs. It
 * rebuilds only when either value changes: it snapshots every beam's components, sorts them so
 * each layer, group and light forms a contiguous run, and refills the four catalog buffers from
 * empty. Each level appends its children before its own element and records first-index and count
 * ranges into the child buffers. Per-beam binding, base-state and resolved-state components are
 * queued during the build and written to the beam entities only after the buffer work, because
 * adding components is a structural change.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Scripting;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Scheduled after BuilderGroupLightBuilderSystem inside the simulation group each frame.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BuilderGroupLightBuilderSystem))]
    public class StageLightCatalogBuildSystem : SystemBase
    {
        /// <summary>
        /// Per-beam snapshots, cleared and refilled on each rebuild and sorted by
        /// CompareBeamRecords; the run bounds passed between BuildCatalog, BuildLayer, BuildGroup
        /// and BuildLight, and LightSegment start/end, are positions in this list.
        /// </summary>
        private readonly List<BeamRecord> m_Records = new List<BeamRecord>(1024);
        /// <summary>
        /// Components queued by BuildLight for ApplyBeamComponents, one entry per beam in catalog
        /// beam order.
        /// </summary>
        private readonly List<BeamApplyRecord> m_BeamApplyRecords = new List<BeamApplyRecord>(1024);
        /// <summary>
        /// Light runs of the group being built; BuildLightSegments refills it for each group, so
        /// its contents hold only within one BuildGroup call.
        /// </summary>
        private readonly List<LightSegment> m_LightSegments = new List<LightSegment>(128);
        /// <summary>
        /// Scratch indices into m_LightSegments, sorted by world x to derive worldXOrderIndex.
        /// </summary>
        private readonly List<int> m_WorldXSort = new List<int>(128);

        private EntityQuery m_CatalogQuery;
        private EntityQuery m_BeamQuery;
        private EntityQuery m_BuilderConfigQuery;
        /// <summary>
        /// Cached catalog entity; Entity.Null until the first EnsureCatalogEntity call, and checked
        /// with Exists on every update.
        /// </summary>
        private Entity m_CatalogEntity;

        [Preserve]
        protected override void OnCreate()
        {
            // Matches any entity that has the catalog component and all four buffers, so an
            // existing catalog with those parts is reused rather than a second one being created.
            m_CatalogQuery = GetEntityQuery(
                ComponentType.ReadWrite<StageLightCatalog>(),
                ComponentType.ReadWrite<StageLightLayerElement>(),
                ComponentType.ReadWrite<StageLightGroupElement>(),
                ComponentType.ReadWrite<StageLightLightElement>(),
                ComponentType.ReadWrite<StageLightBeamElement>());

            // Only entities carrying all five components count as beams; an entity missing any one
            // is left out of both the count and the catalog.
            m_BeamQuery = GetEntityQuery(
                ComponentType.ReadOnly<BuilderGroupLightBinding>(),
                ComponentType.ReadOnly<BuilderGroupLightBeamWorldTransform>(),
                ComponentType.ReadOnly<VolumetricLightBeamEntity.BeamPhotometry>(),
                ComponentType.ReadOnly<VolumetricLightBeamEntity.BeamCone>(),
                ComponentType.ReadOnly<VolumetricLightBeamEntity.BeamAttenuationData>());

            m_BuilderConfigQuery = GetEntityQuery(ComponentType.ReadOnly<BuilderGroupLightConfig>());

            m_CatalogEntity = Entity.Null;
        }

        [Preserve]
        protected override void OnUpdate()
        {
            var em = EntityManager;
            Entity catalogEntity = EnsureCatalogEntity(em);

            DynamicBuffer<StageLightLayerElement> layers = em.GetBuffer<StageLightLayerElement>(catalogEntity);
            DynamicBuffer<StageLightGroupElement> groups = em.GetBuffer<StageLightGroupElement>(catalogEntity);
            DynamicBuffer<StageLightLightElement> lights = em.GetBuffer<StageLightLightElement>(catalogEntity);
            DynamicBuffer<StageLightBeamElement> beams = em.GetBuffer<StageLightBeamElement>(catalogEntity);

            // Only the number of matching beams is compared, not their contents, so moving or
            // recolouring a beam without changing the count or the builder configs does not
            // trigger a rebuild.
            int beamCount = m_BeamQuery.CalculateEntityCount();
            // With no beams, buffers and counts are reset only when the stored beamCount is
            // nonzero, so version is bumped once on the change to empty and later empty updates
            // write nothing.
            if (beamCount == 0)
            {
                StageLightCatalog emptyCatalog = em.GetComponentData<StageLightCatalog>(catalogEntity);
                if (emptyCatalog.beamCount != 0)
                {
                    layers.Clear();
                    groups.Clear();
                    lights.Clear();
                    beams.Clear();

                    emptyCatalog.version++;
                    emptyCatalog.sourceHash = 0;
                    emptyCatalog.builderCount = 0;
                    emptyCatalog.layerCount = 0;
                    emptyCatalog.groupCount = 0;
                    emptyCatalog.lightCount = 0;
                    emptyCatalog.beamCount = 0;
                    emptyCatalog.dirty = 1;
                    em.SetComponentData(catalogEntity, emptyCatalog);
                }
                return;
            }

            int builderConfigHash = ComputeBuilderConfigHash(em);
            StageLightCatalog catalog = em.GetComponentData<StageLightCatalog>(catalogEntity);

            // Matching config hash and beam count mean the catalog is current; the dirty flag
            // raised by the last rebuild is lowered here, so it stays 1 until the next update that
            // finds nothing changed.
            if (catalog.sourceHash == builderConfigHash && catalog.beamCount == beamCount)
            {
                if (catalog.dirty != 0)
                {
                    catalog.dirty = 0;
                    em.SetComponentData(catalogEntity, catalog);
                }
                return;
            }

            // Sorting by builder, layer, group, light and beam keys makes every layer, group and
            // light a contiguous run, which the run-splitting loops depend on.
            CollectRecords(em);
            m_Records.Sort(CompareBeamRecords);

            // Buffers start empty because every stored first-index is a buffer length taken while
            // building, counted from zero.
            layers.Clear();
            groups.Clear();
            lights.Clear();
            beams.Clear();
            m_BeamApplyRecords.Clear();

            BuildCatalog(em, layers, groups, lights, beams);

            catalog.version++;
            catalog.sourceHash = builderConfigHash;
            // CountBuilders relies on the sort having grouped records by builderId.
            catalog.builderCount = CountBuilders(m_Records);
            // Lengths are read before ApplyBeamComponents because adding components is a
            // structural change that invalidates the DynamicBuffer handles fetched above; the
            // buffers are not used after that call.
            catalog.layerCount = layers.Length;
            catalog.groupCount = groups.Length;
            catalog.lightCount = lights.Length;
            catalog.beamCount = beams.Length;
            catalog.dirty = 1;

            ApplyBeamComponents(em);
            em.SetComponentData(catalogEntity, catalog);
        }

        /// <summary>
        /// Returns the cached entity if it still exists, otherwise the first entity matching the
        /// catalog query. Failing both, it creates an entity with the tag, the catalog component
        /// and four empty buffers so later lookups find it through the query. A newly created
        /// catalog component holds default values, so beamCount and sourceHash start at 0.
        /// </summary>
        private Entity EnsureCatalogEntity(EntityManager em)
        {
            if (m_CatalogEntity != Entity.Null && em.Exists(m_CatalogEntity))
            {
                return m_CatalogEntity;
            }

            if (!m_CatalogQuery.IsEmptyIgnoreFilter)
            {
                // When several entities match, the first in the query's array order is used.
                using var entities = m_CatalogQuery.ToEntityArray(Allocator.Temp);
                m_CatalogEntity = entities[0];
                return m_CatalogEntity;
            }

            m_CatalogEntity = em.CreateEntity(
                typeof(StageLightCatalogTag),
                typeof(StageLightCatalog));

            em.AddBuffer<StageLightLayerElement>(m_CatalogEntity);
            em.AddBuffer<StageLightGroupElement>(m_CatalogEntity);
            em.AddBuffer<StageLightLightElement>(m_CatalogEntity);
            em.AddBuffer<StageLightBeamElement>(m_CatalogEntity);
            return m_CatalogEntity;
        }

        /// <summary>
        /// Copies the five components of every beam entity into m_Records, so the build reads plain
        /// structs; their order is fixed afterwards by the sort.
        /// </summary>
        private void CollectRecords(EntityManager em)
        {
            m_Records.Clear();
            using var entities = m_BeamQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                m_Records.Add(new BeamRecord
                {
                    entity = entity,
                    binding = em.GetComponentData<BuilderGroupLightBinding>(entity),
                    transform = em.GetComponentData<BuilderGroupLightBeamWorldTransform>(entity),
                    photometry = em.GetComponentData<VolumetricLightBeamEntity.BeamPhotometry>(entity),
                    cone = em.GetComponentData<VolumetricLightBeamEntity.BeamCone>(entity),
                    attenuation = em.GetComponentData<VolumetricLightBeamEntity.BeamAttenuationData>(entity)
                });
            }
        }

        /// <summary>
        /// Splits the sorted records into SameLayer runs and passes each [start, end) run to
        /// BuildLayer. Example: records whose layers are A, A, B give runs [0,2) and [2,3). Each
        /// run ends where the next begins, so every record lands in exactly one layer.
        /// </summary>
        private void BuildCatalog(
            EntityManager em,
            DynamicBuffer<StageLightLayerElement> layers,
            DynamicBuffer<StageLightGroupElement> groups,
            DynamicBuffer<StageLightLightElement> lights,
            DynamicBuffer<StageLightBeamElement> beams)
        {
            int layerStart = 0;
            while (layerStart < m_Records.Count)
            {
                int start = layerStart;
                BuilderGroupLightBinding first = m_Records[layerStart].binding;
                int layerEnd = layerStart + 1;
                while (layerEnd < m_Records.Count && SameLayer(first, m_Records[layerEnd].binding))
                {
                    layerEnd++;
                }

                BuildLayer(em, start, layerEnd, layers, groups, lights, beams);
                layerStart = layerEnd;
            }
        }

        /// <summary>
        /// Builds every group of one layer run, then appends the layer element pointing at the
        /// group, light and beam ranges those groups added. Because the buffers only grow, each
        /// range is the buffer length before the group loop plus the growth during it.
        /// </summary>
        private void BuildLayer(
            EntityManager em,
            int layerStart,
            int layerEnd,
            DynamicBuffer<StageLightLayerElement> layers,
            DynamicBuffer<StageLightGroupElement> groups,
            DynamicBuffer<StageLightLightElement> lights,
            DynamicBuffer<StageLightBeamElement> beams)
        {
            BuilderGroupLightBinding layerFirst = m_Records[layerStart].binding;
            // The layer element is appended after its groups, but only this method adds to layers,
            // so it still lands at this index, which the groups already store as
            // layerCatalogIndex.
            int layerCatalogIndex = layers.Length;
            int firstGroupIndex = groups.Length;
            int firstLightIndex = lights.Length;
            int firstBeamIndex = beams.Length;

            int groupStart = layerStart;
            while (groupStart < layerEnd)
            {
                int start = groupStart;
                BuilderGroupLightBinding first = m_Records[groupStart].binding;
                int groupEnd = groupStart + 1;
                while (groupEnd < layerEnd && SameGroup(first, m_Records[groupEnd].binding))
                {
                    groupEnd++;
                }

                BuildGroup(em, start, groupEnd, layerCatalogIndex, groups, lights, beams);
                groupStart = groupEnd;
            }

            int groupCount = groups.Length - firstGroupIndex;
            int lightCount = lights.Length - firstLightIndex;
            int beamCount = beams.Length - firstBeamIndex;

            // The layer centre is the unweighted mean of its group centres: groups centred at
            // (0,0,0) and (4,0,0) give (2,0,0) however many lights each has.
            float3 center = float3.zero;
            if (groupCount > 0)
            {
                for (int i = firstGroupIndex; i < groups.Length; i++)
                {
                    center += groups[i].centerPosition;
                }
                center /= groupCount;
            }

            layers.Add(new StageLightLayerElement
            {
                builderId = layerFirst.builderId,
                layerIndex = layerFirst.layerIndex,
                layerType = layerFirst.layerType,
                layerStableKey = ComputeLayerStableKey(layerFirst.builderId, layerFirst.layerId),
                layerId = layerFirst.layerId,
                firstGroupIndex = firstGroupIndex,
                groupCount = groupCount,
                firstLightIndex = firstLightIndex,
                lightCount = lightCount,
                firstBeamIndex = firstBeamIndex,
                beamCount = beamCount,
                centerPosition = center
            });
        }

        /// <summary>
        /// Splits one group run into light segments, ranks them by world x, and emits each light
        /// with its beams. It then appends the group element at groupCatalogIndex, a value
        /// BuildLight has already written into every light and beam.
        /// </summary>
        private void BuildGroup(
            EntityManager em,
            int groupStart,
            int groupEnd,
            int layerCatalogIndex,
            DynamicBuffer<StageLightGroupElement> groups,
            DynamicBuffer<StageLightLightElement> lights,
            DynamicBuffer<StageLightBeamElement> beams)
        {
            BuilderGroupLightBinding groupFirst = m_Records[groupStart].binding;
            int groupCatalogIndex = groups.Length;
            int firstLightIndex = lights.Length;
            int firstBeamIndex = beams.Length;

            BuildLightSegments(groupStart, groupEnd);
            AssignWorldXOrder();

            // The group centre averages the position of each light's first beam, one sample per
            // light rather than per beam.
            float3 center = float3.zero;
            for (int i = 0; i < m_LightSegments.Count; i++)
            {
                center += m_LightSegments[i].position;
            }
            if (m_LightSegments.Count > 0)
            {
                center /= m_LightSegments.Count;
            }

            // The number of records in the run, which is also the number of beams BuildLight adds
            // for this group.
            int groupBeamCount = groupEnd - groupStart;

            for (int i = 0; i < m_LightSegments.Count; i++)
            {
                BuildLight(em, m_LightSegments[i], layerCatalogIndex, groupCatalogIndex, m_LightSegments.Count, groupBeamCount, lights, beams);
            }

            groups.Add(new StageLightGroupElement
            {
                builderId = groupFirst.builderId,
                layerCatalogIndex = layerCatalogIndex,
                layerIndex = groupFirst.layerIndex,
                groupIndex = groupFirst.groupIndex,
                layerType = groupFirst.layerType,
                groupStableKey = ComputeStableKey(groupFirst.builderId, groupFirst.layerId, groupFirst.groupId),
                layerId = groupFirst.layerId,
                groupId = groupFirst.groupId,
                firstLightIndex = firstLightIndex,
                lightCount = m_LightSegments.Count,
                firstBeamIndex = firstBeamIndex,
                beamCount = groupBeamCount,
                centerPosition = center
            });
        }

        /// <summary>
        /// Appends one light element, using the first beam's transform as the light's base pose.
        /// Then, for each beam record in the segment, it queues the three beam components and
        /// appends a beam element. A beam element's position in beams is firstBeamIndex plus its
        /// offset within the segment.
        /// </summary>
        private void BuildLight(
            EntityManager em,
            LightSegment segment,
            int layerCatalogIndex,
            int groupCatalogIndex,
            int groupLightCount,
            int groupBeamCount,
            DynamicBuffer<StageLightLightElement> lights,
            DynamicBuffer<StageLightBeamElement> beams)
        {
            BeamRecord first = m_Records[segment.start];
            BuilderGroupLightBinding firstBinding = first.binding;
            BuilderGroupLightBeamWorldTransform firstTransform = first.transform;
            int lightCatalogIndex = lights.Length;
            int firstBeamIndex = beams.Length;
            int lightBeamCount = segment.end - segment.start;

            lights.Add(new StageLightLightElement
            {
                builderId = firstBinding.builderId,
                layerCatalogIndex = layerCatalogIndex,
                groupCatalogIndex = groupCatalogIndex,
                layerIndex = firstBinding.layerIndex,
                groupIndex = firstBinding.groupIndex,
                lightIndex = firstBinding.lightIndex,
                lightIndexInGroup = segment.lightIndexInGroup,
                worldXOrderIndex = segment.worldXOrderIndex,
                layerId = firstBinding.layerId,
                groupId = firstBinding.groupId,
                lightId = firstBinding.lightId,
                beamCount = lightBeamCount,
                typeLight = firstBinding.typeLight,
                shape = firstBinding.shape,
                stableKey = firstBinding.stableKey,
                firstBeamIndex = firstBeamIndex,
                basePosition = firstTransform.position,
                baseRotation = firstTransform.rotation,
                baseScale = firstTransform.scale
            });

            // beamCatalogIndex walks record positions in m_Records, not positions in the beams
            // buffer.
            for (int beamCatalogIndex = segment.start; beamCatalogIndex < segment.end; beamCatalogIndex++)
            {
                BeamRecord record = m_Records[beamCatalogIndex];
                BuilderGroupLightBinding binding = record.binding;
                // The beam key combines the light's stableKey with beamInstanceIndex, so it
                // depends on neither the entity nor the catalog position.
                int beamStableKey = ComputeBeamStableKey(binding.stableKey, binding.beamInstanceIndex);

                var beamBinding = new StageLightBeamBinding
                {
                    builderId = binding.builderId,
                    layerCatalogIndex = layerCatalogIndex,
                    groupCatalogIndex = groupCatalogIndex,
                    lightCatalogIndex = lightCatalogIndex,
                    beamEntityId = binding.beamEntityId,
                    beamIndexInLight = binding.beamInstanceIndex,
                    beamIndexInGroup = binding.beamIndexInGroup,
                    groupLightIndex = segment.lightIndexInGroup,
                    groupWorldXOrderIndex = segment.worldXOrderIndex,
                    groupLightCount = groupLightCount,
                    lightBeamCount = lightBeamCount,
                    layerId = binding.layerId,
                    layerIdHash = binding.layerHash,
                    layerType = binding.layerType,
                    groupId = binding.groupId,
                    groupIdHash = binding.groupIdHash,
                    lightId = binding.lightId,
                    lightIdHash = binding.lightHash,
                    lightStableKey = binding.stableKey,
                    beamStableKey = beamStableKey,
                    typeLight = binding.typeLight,
                    shape = binding.shape
                };

                // The base state snapshots the beam's transform, photometry, cone and attenuation
                // as read in CollectRecords.
                StageLightBaseBeamState baseState = new StageLightBaseBeamState
                {
                    position = record.transform.position,
                    rotation = record.transform.rotation,
                    scale = record.transform.scale,
                    colorFlatLinear = record.photometry.colorFlatLinear,
                    gradientColor0 = record.photometry.gradientColor0,
                    gradientColor1 = record.photometry.gradientColor1,
                    gradientColor2 = record.photometry.gradientColor2,
                    gradientColor3 = record.photometry.gradientColor3,
                    intensityInside = record.photometry.intensityInside,
                    intensityOutside = record.photometry.intensityOutside,
                    intensityMultiplier = record.photometry.intensityMultiplier,
                    cone = record.cone,
                    attenuation = record.attenuation
                };

                // The resolved state starts as the untouched base: flat colour, intensity scale 1,
                // and no owner or apply target for colour, intensity or shape.
                StageLightResolvedBeamState resolvedState = new StageLightResolvedBeamState
                {
                    position = record.transform.position,
                    rotation = record.transform.rotation,
                    scale = record.transform.scale,
                    colorLinear = record.photometry.colorFlatLinear,
                    intensityScale = 1f,
                    colorOwner = StageLightEffectOwner.None,
                    intensityOwner = StageLightEffectOwner.None,
                    colorApplyTarget = StageLightApplyTarget.None,
                    intensityApplyTarget = StageLightApplyTarget.None,
                    shape = binding.shape,
                    shapeOwner = StageLightEffectOwner.None,
                    shapeApplyTarget = StageLightApplyTarget.None
                };

                // Queued instead of written now, since adding a component is structural and would
                // invalidate the beams buffer still being filled.
                m_BeamApplyRecords.Add(new BeamApplyRecord
                {
                    entity = record.entity,
                    binding = beamBinding,
                    baseState = baseState,
                    resolvedState = resolvedState
                });

                beams.Add(new StageLightBeamElement
                {
                    beamEntity = record.entity,
                    builderId = binding.builderId,
                    layerCatalogIndex = layerCatalogIndex,
                    groupCatalogIndex = groupCatalogIndex,
                    lightCatalogIndex = lightCatalogIndex,
                    beamEntityId = binding.beamEntityId,
                    beamIndexInLight = binding.beamInstanceIndex,
                    beamIndexInGroup = binding.beamIndexInGroup,
                    groupLightIndex = segment.lightIndexInGroup,
                    groupWorldXOrderIndex = segment.worldXOrderIndex,
                    groupLightCount = groupLightCount,
                    lightBeamCount = lightBeamCount,
                    layerId = binding.layerId,
                    groupId = binding.groupId,
                    lightId = binding.lightId,
                    lightStableKey = binding.stableKey,
                    beamStableKey = beamStableKey,
                    typeLight = binding.typeLight,
                    shape = binding.shape
                });
            }
        }

        /// <summary>
        /// Splits [groupStart, groupEnd) into SameLight runs, numbered 0, 1, 2… in sorted order.
        /// Example: lights L0, L0, L1 starting at record 10 give segments [10,12) with index 0 and
        /// [12,13) with index 1. worldXOrderIndex holds that number only until AssignWorldXOrder
        /// overwrites it; position is the first beam's.
        /// </summary>
        private void BuildLightSegments(int groupStart, int groupEnd)
        {
            m_LightSegments.Clear();

            int segmentStart = groupStart;
            int lightIndexInGroup = 0;
            while (segmentStart < groupEnd)
            {
                int start = segmentStart;
                BuilderGroupLightBinding first = m_Records[segmentStart].binding;
                int segmentEnd = segmentStart + 1;
                while (segmentEnd < groupEnd && SameLight(first, m_Records[segmentEnd].binding))
                {
                    segmentEnd++;
                }

                m_LightSegments.Add(new LightSegment
                {
                    start = start,
                    end = segmentEnd,
                    lightIndexInGroup = lightIndexInGroup,
                    worldXOrderIndex = lightIndexInGroup,
                    position = m_Records[start].transform.position,
                    stableKey = first.stableKey
                });

                lightIndexInGroup++;
                segmentStart = segmentEnd;
            }
        }

        /// <summary>
        /// Ranks the current segments by world x and breaks ties by lightIndexInGroup, so equal x
        /// values get a fixed order even though List.Sort is unstable. Example: x values 3, -1, 3
        /// sort to indices 1, 0, 2, giving the segments ranks 1, 0, 2.
        /// </summary>
        private void AssignWorldXOrder()
        {
            m_WorldXSort.Clear();
            for (int i = 0; i < m_LightSegments.Count; i++)
            {
                m_WorldXSort.Add(i);
            }

            m_WorldXSort.Sort((aIndex, bIndex) =>
            {
                LightSegment a = m_LightSegments[aIndex];
                LightSegment b = m_LightSegments[bIndex];
                int cmp = a.position.x.CompareTo(b.position.x);
                if (cmp != 0) return cmp;
                return a.lightIndexInGroup.CompareTo(b.lightIndexInGroup);
            });

            for (int rank = 0; rank < m_WorldXSort.Count; rank++)
            {
                int idx = m_WorldXSort[rank];
                LightSegment segment = m_LightSegments[idx];
                segment.worldXOrderIndex = rank;
                // LightSegment is a struct, so the changed copy must be stored back into the list.
                m_LightSegments[idx] = segment;
            }
        }

        /// <summary>
        /// Writes the queued binding, base and resolved state to each beam entity and skips
        /// entities that no longer exist; AddOrSet may add components, so this runs after all
        /// buffer writes.
        /// </summary>
        private void ApplyBeamComponents(EntityManager em)
        {
            for (int i = 0; i < m_BeamApplyRecords.Count; i++)
            {
                BeamApplyRecord record = m_BeamApplyRecords[i];
                if (!em.Exists(record.entity))
                {
                    continue;
                }

                AddOrSet(em, record.entity, record.binding);
                AddOrSet(em, record.entity, record.baseState);
                AddOrSet(em, record.entity, record.resolvedState);
            }
        }

        /// <summary>
        /// Sets the component if the entity has it, otherwise adds it; the add path is a structural
        /// change.
        /// </summary>
        private static void AddOrSet<T>(EntityManager em, Entity entity, in T value) where T : unmanaged, IComponentData
        {
            if (em.HasComponent<T>(entity))
            {
                em.SetComponentData(entity, value);
                return;
            }

            em.AddComponentData(entity, value);
        }

        /// <summary>
        /// SameGroup implies SameLayer, and SameLight implies SameGroup, so a light run never
        /// crosses a group or layer boundary.
        /// </summary>
        private static bool SameGroup(in BuilderGroupLightBinding a, in BuilderGroupLightBinding b)
        {
            return SameLayer(a, b) &&
                   a.groupIndex == b.groupIndex &&
                   a.groupId.Equals(b.groupId);
        }

        private static bool SameLayer(in BuilderGroupLightBinding a, in BuilderGroupLightBinding b)
        {
            return a.builderId == b.builderId &&
                   a.layerIndex == b.layerIndex &&
                   a.layerId.Equals(b.layerId);
        }

        private static bool SameLight(in BuilderGroupLightBinding a, in BuilderGroupLightBinding b)
        {
            return SameGroup(a, b) &&
                   a.lightIndex == b.lightIndex &&
                   a.stableKey == b.stableKey &&
                   a.lightId.Equals(b.lightId);
        }

        /// <summary>
        /// Orders by builderId, layerIndex, groupIndex, lightIndex, stableKey, lightId and
        /// beamInstanceIndex, with beamEntityId as the last tie-break, so records fall into nested
        /// layer, group and light runs.
        /// </summary>
        private static int CompareBeamRecords(BeamRecord a, BeamRecord b)
        {
            int result = a.binding.builderId.CompareTo(b.binding.builderId);
            if (result != 0) return result;

            result = a.binding.layerIndex.CompareTo(b.binding.layerIndex);
            if (result != 0) return result;

            result = a.binding.groupIndex.CompareTo(b.binding.groupIndex);
            if (result != 0) return result;

            result = a.binding.lightIndex.CompareTo(b.binding.lightIndex);
            if (result != 0) return result;

            result = a.binding.stableKey.CompareTo(b.binding.stableKey);
            if (result != 0) return result;

            result = a.binding.lightId.CompareTo(b.binding.lightId);
            if (result != 0) return result;

            result = a.binding.beamInstanceIndex.CompareTo(b.binding.beamInstanceIndex);
            if (result != 0) return result;

            return a.binding.beamEntityId.CompareTo(b.binding.beamEntityId);
        }

        /// <summary>
        /// Counts changes of builderId along the sorted list; the i == 0 check counts the first
        /// record even when its builderId equals the int.MinValue start value. Example: ids 2, 2, 5
        /// give 2.
        /// </summary>
        private static int CountBuilders(List<BeamRecord> records)
        {
            int count = 0;
            int lastBuilder = int.MinValue;
            for (int i = 0; i < records.Count; i++)
            {
                int builderId = records[i].binding.builderId;
                if (i == 0 || builderId != lastBuilder)
                {
                    count++;
                    lastBuilder = builderId;
                }
            }
            return count;
        }

        /// <summary>
        /// Mixes the config count and six fields of each config into one int seeded with 17, and
        /// returns 17 when there are no configs. Configs are read in query array order; a change in
        /// any mixed field usually changes the result, though different inputs can collide.
        /// </summary>
        private int ComputeBuilderConfigHash(EntityManager em)
        {
            int h = 17;
            if (m_BuilderConfigQuery.IsEmptyIgnoreFilter)
            {
                return h;
            }

            using var entities = m_BuilderConfigQuery.ToEntityArray(Allocator.Temp);
            AddHash(ref h, entities.Length);
            for (int i = 0; i < entities.Length; i++)
            {
                BuilderGroupLightConfig config = em.GetComponentData<BuilderGroupLightConfig>(entities[i]);
                AddHash(ref h, config.builderId);
                AddHash(ref h, config.layoutVersion);
                AddHash(ref h, config.templateVersion);
                AddHash(ref h, config.layoutHash);
                AddHash(ref h, config.templateHash);
                AddHash(ref h, config.spawnCount);
            }
            return h;
        }

        /// <summary>
        /// Group key from builderId and the FNV-1a hashes of the layer and group id strings, mixed
        /// with AddHash in that order.
        /// </summary>
        private static int ComputeStableKey(int builderId, FixedString64Bytes layerId, FixedString64Bytes groupId)
        {
            int h = 17;
            AddHash(ref h, builderId);
            AddHash(ref h, Fnv1a(layerId.ToString()));
            AddHash(ref h, Fnv1a(groupId.ToString()));
            return h;
        }

        /// <summary>
        /// Same mix as ComputeStableKey, without the group id.
        /// </summary>
        private static int ComputeLayerStableKey(int builderId, FixedString64Bytes layerId)
        {
            int h = 17;
            AddHash(ref h, builderId);
            AddHash(ref h, Fnv1a(layerId.ToString()));
            return h;
        }

        /// <summary>
        /// Mixes the light key, then the beam index: light key 3 and beam 1 give (17*31)^3 = 524,
        /// then 524*31 = 16244, ^1 = 16245.
        /// </summary>
        private static int ComputeBeamStableKey(int lightStableKey, int beamIndexInLight)
        {
            int h = 17;
            AddHash(ref h, lightStableKey);
            AddHash(ref h, beamIndexInLight);
            return h;
        }

        /// <summary>
        /// 32-bit FNV-1a over UTF-16 code units, with each char XORed in whole; null or empty text
        /// returns 0 rather than the offset basis.
        /// </summary>
        private static int Fnv1a(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            unchecked
            {
                uint hash = 2166136261;
                for (int i = 0; i < text.Length; i++)
                {
                    hash ^= text[i];
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }

        /// <summary>
        /// Multiply by 31, then XOR, wrapping on overflow instead of throwing.
        /// </summary>
        private static void AddHash(ref int h, int value)
        {
            unchecked
            {
                h = (h * 31) ^ value;
            }
        }

        /// <summary>
        /// Snapshot of one beam entity's components, taken by CollectRecords.
        /// </summary>
        private struct BeamRecord
        {
            public Entity entity;
            public BuilderGroupLightBinding binding;
            public BuilderGroupLightBeamWorldTransform transform;
            public VolumetricLightBeamEntity.BeamPhotometry photometry;
            public VolumetricLightBeamEntity.BeamCone cone;
            public VolumetricLightBeamEntity.BeamAttenuationData attenuation;
        }

        /// <summary>
        /// Everything ApplyBeamComponents writes to one beam entity.
        /// </summary>
        private struct BeamApplyRecord
        {
            public Entity entity;
            public StageLightBeamBinding binding;
            public StageLightBaseBeamState baseState;
            public StageLightResolvedBeamState resolvedState;
        }

        /// <summary>
        /// A light run: its [start, end) positions in m_Records, its rank in sorted order and by
        /// world x within the group, and its first beam's position and stable key.
        /// </summary>
        private struct LightSegment
        {
            public int start;
            public int end;
            public int lightIndexInGroup;
            public int worldXOrderIndex;
            public float3 position;
            public int stableKey;
        }
    }
}
