/*
 * Each frame, works out the world transform, GPU effect parameters, dirty flags and resolved pose
 * of every stage-light beam from its base pose and the active cues. OnUpdate reads the singleton
 * active-cue set and the optional catalog singleton, returns early when nothing relevant has
 * changed, and otherwise picks a path. A full parallel pass rebuilds every beam in the beam query.
 * A scoped single-threaded pass re-resolves only catalog beam ranges touched by CPU time-based
 * cues. A single-threaded direct-light job then layers light-targeted cues on top of the resolved
 * state. ResolveTransformForBeam holds the shared per-beam logic, and every job is chained through
 * state.Dependency in that order.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Profiling;
using Unity.Transforms;
using UnityEngine.Scripting;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Transform resolver: applies base transform + effect params, writes LTW/GPU/Dirty/Resolved.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(StageLightCueActivationSystem))]
    [UpdateAfter(typeof(VolumetricLightBeamEntity.BeamDerivedSystem))]
    public partial struct StageLightTransformResolverSystem : ISystem
    {
        /// <summary>
        /// Singleton entity carrying StageLightActiveCueSet and its StageLightActiveCueElement
        /// buffer; OnUpdate reads it with GetSingletonEntity.
        /// </summary>
        private EntityQuery m_ActiveCueQuery;
        /// <summary>
        /// Beams that own every component the resolve reads or writes; the full pass runs over this
        /// query and its entity count feeds the context hash.
        /// </summary>
        private EntityQuery m_BeamQuery;
        /// <summary>
        /// Optional catalog singleton; when it is empty, the catalog arrays stay uncreated and the
        /// scoped path cannot run.
        /// </summary>
        private EntityQuery m_CatalogQuery;
        /// <summary>
        /// Values of the cue hash, context hash and the two playback flags from the last frame that
        /// did work; a change in any of them forces a full pass.
        /// </summary>
        private int m_LastGpuActiveCueStableHash;
        private int m_LastGpuResolveContextHash;
        private byte m_LastGpuHasEnabledPlayback;
        private byte m_LastGpuShouldResetWhenDisabled;
        /// <summary>
        /// Holds the scope-hash to binding-index map plus the entity and binding arrays used by the
        /// direct-light job; it is rebuilt on demand and disposed in OnDestroy.
        /// </summary>
        private StageLightDirectLightBindingCache m_DirectLightCache;
        /// <summary>
        /// Maps group and layer targets to ranges of catalog beam indices for the scoped pass;
        /// rebuilt when the catalog version changes.
        /// </summary>
        private StageLightBeamScopeCache m_BeamScopeCache;

        /// <summary>
        /// These markers wrap only the main-thread scheduling calls, so they time scheduling and
        /// cache work, not the job bodies.
        /// </summary>
        static readonly ProfilerMarker s_FullPassJobMarker = new("Transform.FullPassJob");
        static readonly ProfilerMarker s_DirectLightPathMarker = new("Transform.DirectLightPath");
        static readonly ProfilerMarker s_ScopeUpdateMarker = new("Transform.ScopeUpdate");

        public void OnCreate(ref SystemState state)
        {
            // Both queries are built once here and reused every frame; the caches are struct
            // fields and need no setup beyond their own RebuildIfNeeded calls.
            m_ActiveCueQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightActiveCueSet>(),
                ComponentType.ReadOnly<StageLightActiveCueElement>());

            m_BeamQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightBeamBinding>(),
                ComponentType.ReadOnly<StageLightBaseBeamState>(),
                ComponentType.ReadWrite<LocalToWorld>(),
                ComponentType.ReadWrite<VolumetricLightBeamEntity.BeamStageLightGpuEffectData>(),
                ComponentType.ReadWrite<VolumetricLightBeamEntity.BeamDirtyState>(),
                ComponentType.ReadWrite<StageLightResolvedBeamState>());

            m_CatalogQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightCatalog>(),
                ComponentType.ReadOnly<StageLightLayerElement>(),
                ComponentType.ReadOnly<StageLightGroupElement>(),
                ComponentType.ReadOnly<StageLightLightElement>(),
                ComponentType.ReadOnly<StageLightBeamElement>());
        }

        public void OnDestroy(ref SystemState state)
        {
            // Releases the native containers the two caches own.
            m_DirectLightCache.Dispose();
            m_BeamScopeCache.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            // A diagnostics toggle can switch off every transform write, leaving beams at whatever
            // pose they last had.
            if (VolumetricLightBeamEntity.BeamRuntimeDiagnosticsToggles.DisableTransformUpdates) return;
            // Without an active-cue singleton or any beam there is nothing to resolve, and
            // GetSingletonEntity below would fail on an empty query.
            if (m_ActiveCueQuery.IsEmptyIgnoreFilter || m_BeamQuery.IsEmptyIgnoreFilter) return;

            var activeCueEntity = m_ActiveCueQuery.GetSingletonEntity();
            var activeCueSet = state.EntityManager.GetComponentData<StageLightActiveCueSet>(activeCueEntity);

            // With playback off and no reset request, beams keep their last resolved state and no
            // job is scheduled.
            if (activeCueSet.hasEnabledPlayback == 0 && activeCueSet.shouldResetWhenDisabled == 0)
                return;

            // Circle-rotate motion with no catalog cannot take the early return below, so such
            // frames always go on to schedule work.
            bool canUseLightweightPath = !(activeCueSet.hasCircleRotateMotion != 0 && m_CatalogQuery.IsEmptyIgnoreFilter);
            var beamEntityCount = m_BeamQuery.CalculateEntityCount();
            // Folds the beam count and catalog identity into one int, so a change in beam or
            // catalog count, version or source forces a refresh.
            var resolveContextHash = ComputeTransformResolveContextHash(ref state, beamEntityCount, m_CatalogQuery);
            // When GPU effects are preferred, time-driven motion is written as parameters for the
            // GPU to animate, so the CPU does not need to re-resolve each frame.
            bool preferGpuEffects = VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.ShouldUseGpuStageLightEffects();
            // A CPU per-frame patch is only needed when motion is evaluated on the CPU and some
            // active cue varies with time.
            bool canUseCpuTransformTimePatch = !preferGpuEffects && activeCueSet.hasCpuTransformTimeEffect != 0;
            bool needsResolveRefresh =
                m_LastGpuActiveCueStableHash != activeCueSet.activeCueStableHash
                || m_LastGpuResolveContextHash != resolveContextHash
                || m_LastGpuHasEnabledPlayback != activeCueSet.hasEnabledPlayback
                || m_LastGpuShouldResetWhenDisabled != activeCueSet.shouldResetWhenDisabled;

            // Example: GPU effects on, same cue hash and context as last frame; the GPU animates
            // from the stored parameters and this frame does nothing.
            if (canUseLightweightPath && !needsResolveRefresh && !canUseCpuTransformTimePatch)
                return;

            // The stored values are updated before scheduling, so the next frame compares against
            // this frame's inputs even if work here is partial.
            m_LastGpuActiveCueStableHash = activeCueSet.activeCueStableHash;
            m_LastGpuResolveContextHash = resolveContextHash;
            m_LastGpuHasEnabledPlayback = activeCueSet.hasEnabledPlayback;
            m_LastGpuShouldResetWhenDisabled = activeCueSet.shouldResetWhenDisabled;

            // AsNativeArray views the buffer memory directly; the jobs scheduled below read it, so
            // no structural change to that entity may happen while they run.
            var activeCues = state.EntityManager.GetBuffer<StageLightActiveCueElement>(activeCueEntity, true).AsNativeArray();
            // Left default when there is no catalog; IsCreated is then false, which
            // hasCatalogBeams relies on.
            NativeArray<StageLightLayerElement> catalogLayers = default;
            NativeArray<StageLightGroupElement> catalogGroups = default;
            NativeArray<StageLightLightElement> catalogLights = default;
            NativeArray<StageLightBeamElement> catalogBeams = default;
            var catalogData = default(StageLightCatalog);

            if (!m_CatalogQuery.IsEmptyIgnoreFilter)
            {
                var catalogEntity = m_CatalogQuery.GetSingletonEntity();
                catalogData = state.EntityManager.GetComponentData<StageLightCatalog>(catalogEntity);
                catalogLayers = state.EntityManager.GetBuffer<StageLightLayerElement>(catalogEntity, true).AsNativeArray();
                catalogGroups = state.EntityManager.GetBuffer<StageLightGroupElement>(catalogEntity, true).AsNativeArray();
                catalogLights = state.EntityManager.GetBuffer<StageLightLightElement>(catalogEntity, true).AsNativeArray();
                catalogBeams = state.EntityManager.GetBuffer<StageLightBeamElement>(catalogEntity, true).AsNativeArray();
            }

            // Light-targeted cues only count while playback is enabled; during a reset-only frame
            // they are ignored and beams return to base through the full pass.
            bool hasDirectLightHashCue = activeCueSet.hasEnabledPlayback != 0 && activeCueSet.hasDirectLightHashCue != 0;
            int dirtyBeamResolveCount = 0;

            // === DIRECT-LIGHT PATH ===
            if (hasDirectLightHashCue)
            {
                using (s_DirectLightPathMarker.Auto())
                {
                    // The cache is rebuilt from the beam and catalog queries only when its own
                    // check says so. The count comes from a matching scan that warns about missing
                    // bindings when diagnostics are on, and otherwise from the cached binding
                    // count.
                    m_DirectLightCache.RebuildIfNeeded(ref state, m_BeamQuery, m_CatalogQuery);
                    dirtyBeamResolveCount = StageLightDirectLightBindingCache.RuntimeEnableDirectLightBindingDiagnostics
                        ? m_DirectLightCache.CountMatchesAndWarnMissing(activeCues)
                        : m_DirectLightCache.bindingCount;
                }
            }

            // === MAIN TRANSFORM PASS ===
            bool hasCatalogBeams = catalogBeams.IsCreated && catalogBeams.Length > 0;
            // Without catalog beams there are no scope ranges to patch, so every beam goes through
            // the full parallel pass.
            // Direct-light cues layer on the resolved state, so that state is rebuilt from the
            // base state every frame they are active.
            bool needsFullPass = needsResolveRefresh || !hasCatalogBeams || hasDirectLightHashCue;

            // Because hasDirectLightHashCue forces this branch, the direct-light job below always
            // runs after a fresh full resolve in the same frame.
            if (needsFullPass)
            {
                // The full pass touches every beam in the query, so this count replaces any value
                // taken from the direct-light cache step.
                dirtyBeamResolveCount = beamEntityCount;
                // The job copies the playback flag from the cue set; with it zero, every beam
                // resolves to its sanitized base pose and zeroed effect parameters.
                var job = new ResolveTransformJob
                {
                    activeCues = activeCues,
                    groups = catalogGroups,
                    lights = catalogLights,
                    elapsedSec = activeCueSet.elapsedTimeSec,
                    hasEnabledPlayback = activeCueSet.hasEnabledPlayback,
                    preferGpuStageLightEffects = preferGpuEffects ? (byte)1 : (byte)0
                };

                // The parallel job writes to LocalToWorld and the other per-beam components, so it
                // is chained onto state.Dependency for later systems.
                using (s_FullPassJobMarker.Auto())
                    state.Dependency = job.ScheduleParallel(m_BeamQuery, state.Dependency);
            }
            else if (canUseCpuTransformTimePatch)
            {
                // Only reached with a catalog present, no refresh needed, no direct-light cue, and
                // CPU time-based effects active; it re-resolves just the beams those cues reach.
                dirtyBeamResolveCount = ScheduleScopedTransformUpdate(
                    ref state,
                    activeCues,
                    catalogData,
                    catalogLayers,
                    catalogGroups,
                    catalogLights,
                    catalogBeams,
                    activeCueSet.elapsedTimeSec);
            }

            // === DIRECT-LIGHT BINDING PATH ===
            if (hasDirectLightHashCue)
            {
                using (s_DirectLightPathMarker.Auto())
                {
                    // Scheduled after the full pass through state.Dependency, so it reads the
                    // resolved state that pass has just written and layers light-targeted cues on
                    // it.
                    var job = new StageLightDirectLightTransformJob
                    {
                        activeCues = activeCues,
                        groups = catalogGroups,
                        lights = catalogLights,
                        directLightScopeHashToBindingIndex = m_DirectLightCache.directLightScopeHashToBindingIndex,
                        entities = m_DirectLightCache.entities,
                        bindings = m_DirectLightCache.bindings,
                        baseStateLookup = state.GetComponentLookup<StageLightBaseBeamState>(true),
                        ltwLookup = state.GetComponentLookup<LocalToWorld>(false),
                        gpuEffectLookup = state.GetComponentLookup<VolumetricLightBeamEntity.BeamStageLightGpuEffectData>(false),
                        dirtyLookup = state.GetComponentLookup<VolumetricLightBeamEntity.BeamDirtyState>(false),
                        resolvedLookup = state.GetComponentLookup<StageLightResolvedBeamState>(false),
                        elapsedSec = activeCueSet.elapsedTimeSec,
                        preferGpuStageLightEffects = preferGpuEffects ? (byte)1 : (byte)0
                    };

                    // Run as a single IJob because several cues can write the same entity through
                    // the lookups.
                    state.Dependency = job.Schedule(state.Dependency);
                }
            }

            // Reports how many beams this system may have dirtied this frame; the other three
            // producer slots are passed as zero.
            VolumetricLightBeamEntity.BeamPerfInstrumentationRuntime.ReportStageDirtyProducers(
                dirtyBeamResolveCount, 0, 0, 0);
        }

        /// <summary>
        /// Builds the catalog index ranges reached by CPU time-based cues, schedules one job over
        /// them, and returns the beam count it reports as touched. Scheduling is skipped when no
        /// range is found.
        /// </summary>
        private int ScheduleScopedTransformUpdate(
            ref SystemState state,
            NativeArray<StageLightActiveCueElement> activeCues,
            in StageLightCatalog catalogData,
            NativeArray<StageLightLayerElement> layers,
            NativeArray<StageLightGroupElement> groups,
            NativeArray<StageLightLightElement> lights,
            NativeArray<StageLightBeamElement> catalogBeams,
            double elapsedSec)
        {
            // The catalog version is the rebuild key, so ranges stay valid until the catalog
            // changes.
            m_BeamScopeCache.RebuildIfNeeded(layers, groups, catalogData.version);

            // Each int2 holds a start index in x and a beam count in y. TempJob is used because
            // the job reads the list; it is freed through the job dependency or immediately when
            // empty.
            var scopeRanges = new NativeList<int2>(Allocator.TempJob);
            int scopedBeamCount = 0;

            for (int i = 0; i < activeCues.Length; i++)
            {
                var cue = activeCues[i].cue;
                // Light-targeted cues belong to the direct-light job, and cues without a
                // time-based effect give the same result every frame, so neither needs a patch.
                if (cue.targetLightIdHash != 0 || !StageLightEffectMath.HasTransformTimeEffect(in cue))
                    continue;

                if (StageLightEffectMath.HasSpecificGroupTarget(in cue))
                    scopedBeamCount += m_BeamScopeCache.AddGroupScopeRanges(scopeRanges, in cue, groups);
                else if (StageLightEffectMath.HasSpecificLayerTarget(in cue))
                    scopedBeamCount += m_BeamScopeCache.AddLayerScopeRanges(scopeRanges, in cue, layers);
                else
                {
                    // A cue with no group or layer target reaches every catalog beam; for 120
                    // catalog beams it adds (0, 120) and sets the count to 120.
                    scopeRanges.Add(new int2(0, catalogBeams.Length));
                    scopedBeamCount = catalogBeams.Length;
                }
            }

            // No cue produced a range, so nothing is scheduled and nothing is reported.
            if (scopeRanges.Length == 0)
            {
                scopeRanges.Dispose();
                return 0;
            }

            // One zeroed byte per catalog beam, so beams covered by overlapping ranges are
            // resolved once.
            var visited = new NativeArray<byte>(catalogBeams.Length, Allocator.TempJob, NativeArrayOptions.ClearMemory);
            var job = new StageLightScopeResolveTransformJob
            {
                activeCues = activeCues,
                groups = groups,
                lights = lights,
                catalogBeams = catalogBeams,
                scopeRanges = scopeRanges.AsArray(),
                bindingLookup = state.GetComponentLookup<StageLightBeamBinding>(true),
                baseStateLookup = state.GetComponentLookup<StageLightBaseBeamState>(true),
                ltwLookup = state.GetComponentLookup<LocalToWorld>(false),
                gpuEffectLookup = state.GetComponentLookup<VolumetricLightBeamEntity.BeamStageLightGpuEffectData>(false),
                dirtyLookup = state.GetComponentLookup<VolumetricLightBeamEntity.BeamDirtyState>(false),
                resolvedLookup = state.GetComponentLookup<StageLightResolvedBeamState>(false),
                visited = visited,
                elapsedSec = elapsedSec
            };

            using (s_ScopeUpdateMarker.Auto())
                state.Dependency = job.Schedule(state.Dependency);

            // Both temporary containers are disposed only after the scoped job finishes, by
            // chaining the disposal onto its handle.
            state.Dependency = visited.Dispose(state.Dependency);
            state.Dependency = scopeRanges.Dispose(state.Dependency);
            return scopedBeamCount;
        }

        // --- Core resolve logic ---

        private static int ComputeTransformResolveContextHash(
            ref SystemState state,
            int beamEntityCount,
            EntityQuery catalogQuery)
        {
            // Classic 17/397 combine; multiplication binds tighter than XOR. With 10 beams and no
            // catalog: 17 * 397 = 6749, and 6749 ^ 10 = 6743.
            int hash = 17;
            hash = hash * 397 ^ beamEntityCount;
            if (!catalogQuery.IsEmptyIgnoreFilter)
            {
                var catalogEntity = catalogQuery.GetSingletonEntity();
                var catalog = state.EntityManager.GetComponentData<StageLightCatalog>(catalogEntity);
                hash = hash * 397 ^ catalog.version;
                hash = hash * 397 ^ catalog.sourceHash;
                hash = hash * 397 ^ catalog.beamCount;
            }
            return hash;
        }

        /// <summary>
        /// Core per-beam transform resolve. Called by both the main parallel job and
        /// the scoped lookup job so behavior stays identical.
        /// </summary>
        private static void ResolveTransformForBeam(
            NativeArray<StageLightActiveCueElement> activeCues,
            NativeArray<StageLightGroupElement> groups,
            NativeArray<StageLightLightElement> lights,
            double elapsedSec,
            byte hasEnabledPlayback,
            byte preferGpuStageLightEffects,
            in StageLightBeamBinding binding,
            in StageLightBaseBeamState baseState,
            ref LocalToWorld ltw,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect,
            ref VolumetricLightBeamEntity.BeamDirtyState dirty,
            ref StageLightResolvedBeamState resolved)
        {
            // The base rotation is normalized and the scale sanitized before any effect composes
            // on them, so degenerate authoring data cannot spread into the matrix.
            float3 position = baseState.position;
            var rotation = StageLightEffectMath.NormalizeQuaternion(baseState.rotation);
            float3 scale = StageLightEffectMath.SanitizeScale(baseState.scale);
            // Non-effect fields of the GPU data are kept from the current value; only the motion
            // and pattern parameter vectors are reset here.
            var updatedGpuEffect = gpuEffect;
            updatedGpuEffect.motionEffectParams0 = float4.zero;
            updatedGpuEffect.motionEffectParams1 = float4.zero;
            updatedGpuEffect.motionEffectParams2 = float4.zero;
            updatedGpuEffect.patternEffectParams0 = float4.zero;
            updatedGpuEffect.patternEffectParams1 = float4.zero;
            updatedGpuEffect.patternEffectParams2 = float4.zero;
            bool useGpuStageLightEffects = preferGpuStageLightEffects != 0;

            // With playback disabled the loop is skipped, and the beam falls back to its base pose
            // with cleared parameters, which is how a reset-when-disabled frame restores beams.
            if (hasEnabledPlayback != 0)
            {
                for (int cueIndex = 0; cueIndex < activeCues.Length; cueIndex++)
                {
                    var activeCueElement = activeCues[cueIndex];
                    var cue = activeCueElement.cue;

                    // Light-targeted cues are left to the direct-light job; the others must match
                    // the beam's layer and group to apply.
                    if (cue.targetLightIdHash != 0
                        || !StageLightEffectMath.MatchesLayer(in cue, in binding)
                        || !StageLightEffectMath.MatchesGroup(in cue, in binding))
                        continue;

                    // The suppression check gets the whole cue list and this cue's index, so
                    // whether a cue is suppressed can depend on the other active cues; pattern
                    // effects below skip this check.
                    bool suppress = StageLightEffectMath.IsNarrowEffectSuppressed(activeCues, cueIndex, in binding);
                    bool matchesLight = StageLightEffectMath.MatchesLight(in cue, in binding);
                    // A cue with no specific light target applies group motion to every matching
                    // beam; a cue that names a light applies it only to that light's beams.
                    bool passesLightGate = !StageLightEffectMath.HasSpecificLightTarget(in cue) || matchesLight;
                    float motionTime = StageLightEffectMath.ResolveNormalizedTime(in activeCueElement, elapsedSec);

                    if (!suppress && passesLightGate && cue.groupMotionEffect != StageLightMotionEffect.None)
                    {
                        if (useGpuStageLightEffects)
                        {
                            // Circle-rotate first tries to encode its motion as GPU parameters;
                            // when that fails, it falls back to the CPU group motion at the
                            // current time.
                            if (cue.groupMotionEffect == StageLightMotionEffect.CircleRotate)
                            {
                                if (!StageLightEffectMath.TryWriteCircleRotateGpuParams(
                                        in cue, in binding, groups, lights, ref rotation, ref updatedGpuEffect))
                                    StageLightEffectMath.ApplyGroupMotion(in cue, in binding, motionTime, ref position, ref rotation);
                            }
                            else
                                StageLightEffectMath.WriteMotionGpuParams(
                                    in cue,
                                    StageLightEffectMath.GetGroupPhaseIndex(in binding),
                                    StageLightEffectMath.GetGroupPhaseCount(in binding),
                                    ref updatedGpuEffect);
                        }
                        else
                        {
                            // On the CPU, circle-rotate first tries to turn the beam about its
                            // light centre; the empty statement means success needs nothing more,
                            // and otherwise generic group motion applies.
                            if (cue.groupMotionEffect == StageLightMotionEffect.CircleRotate
                                && StageLightEffectMath.TryApplyCircleRotateByLightCenter(
                                    in cue, in binding, groups, lights, motionTime, ref rotation))
                                ;
                            else
                                StageLightEffectMath.ApplyGroupMotion(in cue, in binding, motionTime, ref position, ref rotation);
                        }
                    }

                    // Light motion needs an actual light match, not just the light gate used
                    // above, so a cue with no light target does not apply light motion.
                    if (!suppress && matchesLight && cue.lightMotionEffect != StageLightMotionEffect.None)
                    {
                        if (useGpuStageLightEffects)
                            StageLightEffectMath.WriteMotionGpuParams(
                                in cue, cue.lightMotionEffect,
                                StageLightEffectMath.GetLightPhaseIndex(in binding),
                                StageLightEffectMath.GetLightPhaseCount(in binding),
                                ref updatedGpuEffect);
                        else
                            StageLightEffectMath.ApplyLightMotion(in cue, in binding, motionTime, ref position, ref rotation);
                    }

                    // Pattern effects apply only to multi-beam lights that match the cue's light.
                    if (matchesLight
                        && binding.typeLight == StageLightLightType.MultiBeam
                        && cue.lightPatternEffect != StageLightPatternEffect.None)
                    {
                        if (useGpuStageLightEffects)
                            StageLightEffectMath.WritePatternGpuParams(
                                in cue,
                                StageLightEffectMath.GetLightPhaseIndex(in binding),
                                StageLightEffectMath.GetLightPhaseCount(in binding),
                                ref updatedGpuEffect);
                        else
                            StageLightEffectMath.ApplyLightPattern(in cue, in binding, motionTime, ref rotation);
                    }
                }
            }

            // --- Final write-back ---
            var updatedLtw = float4x4.TRS(position, rotation, scale);
            var dirtyFlags = VolumetricLightBeamEntity.BeamDirtyFlags.None;
            // When the resolved state has a known shape, this method does not write LocalToWorld;
            // the GPU data and resolved pose are still updated.
            bool shapeSpecificSweepNeeded = resolved.shape != StageLightBeamShape.Unknown;

            // The near-equality test keeps tiny float differences from marking the beam dirty
            // every frame.
            if (!shapeSpecificSweepNeeded && !StageLightEffectMath.NearlyEqual(in ltw.Value, in updatedLtw))
            {
                ltw.Value = updatedLtw;
                // A transform change also dirties the GPU payload, which carries data derived from
                // the transform.
                dirtyFlags |= VolumetricLightBeamEntity.BeamDirtyFlags.Transform | VolumetricLightBeamEntity.BeamDirtyFlags.GpuPayload;
            }

            if (!StageLightEffectMath.NearlyEqual(in gpuEffect, in updatedGpuEffect))
            {
                gpuEffect = updatedGpuEffect;
                dirtyFlags |= VolumetricLightBeamEntity.BeamDirtyFlags.GpuPayload;
            }

            // Flags are only ORed in and never cleared here, so flags set earlier by other systems
            // are kept.
            if (dirtyFlags != VolumetricLightBeamEntity.BeamDirtyFlags.None)
                dirty.flags |= dirtyFlags;

            // The resolved pose is stored only when it moved, which leaves the component untouched
            // on frames with no change.
            if (!StageLightEffectMath.NearlyEqual(resolved.position, position)
                || !StageLightEffectMath.NearlyEqual(resolved.rotation, rotation)
                || !StageLightEffectMath.NearlyEqual(resolved.scale, scale))
            {
                resolved.position = position;
                resolved.rotation = rotation;
                resolved.scale = scale;
            }
        }

        // --- Job structs ---

        [BurstCompile]
        private struct StageLightDirectLightTransformJob : IJob
        {
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            [ReadOnly] public NativeArray<StageLightGroupElement> groups;
            [ReadOnly] public NativeArray<StageLightLightElement> lights;
            /// <summary>
            /// One scope hash can map to several binding indices; the indices point into both
            /// entities and bindings.
            /// </summary>
            [ReadOnly] public NativeParallelMultiHashMap<int, int> directLightScopeHashToBindingIndex;
            [ReadOnly] public NativeArray<Entity> entities;
            [ReadOnly] public NativeArray<StageLightBeamBinding> bindings;
            [ReadOnly] public ComponentLookup<StageLightBaseBeamState> baseStateLookup;
            public ComponentLookup<LocalToWorld> ltwLookup;
            public ComponentLookup<VolumetricLightBeamEntity.BeamStageLightGpuEffectData> gpuEffectLookup;
            public ComponentLookup<VolumetricLightBeamEntity.BeamDirtyState> dirtyLookup;
            public ComponentLookup<StageLightResolvedBeamState> resolvedLookup;
            public double elapsedSec;
            public byte preferGpuStageLightEffects;

            public void Execute()
            {
                for (int i = 0; i < activeCues.Length; i++)
                {
                    var activeCueElement = activeCues[i];
                    var cue = activeCueElement.cue;
                    // A zero hash means the cue is not light-targeted and was already handled by
                    // the full pass.
                    if (cue.targetLightIdHash == 0)
                        continue;

                    int scopeHash = StageLightEffectMath.ResolveDirectLightScopeHash(in cue);
                    int bindingIndex;
                    NativeParallelMultiHashMapIterator<int> iterator;

                    // No binding is registered for this scope, so the cue reaches no beam.
                    if (!directLightScopeHashToBindingIndex.TryGetFirstValue(scopeHash, out bindingIndex, out iterator))
                        continue;

                    // Normalized time depends only on the cue and elapsed time, so it is computed
                    // once per cue, outside the binding loop.
                    float motionTime = StageLightEffectMath.ResolveNormalizedTime(in activeCueElement, elapsedSec);
                    do
                    {
                        // The uint cast rejects negative and too-large indices in one test; for
                        // example, -1 becomes 4294967295. In a do-while, continue jumps to the
                        // while condition, so the iterator still advances.
                        if ((uint)bindingIndex >= (uint)bindings.Length)
                            continue;

                        var binding = bindings[bindingIndex];
                        // Layer, group and light must all match here, so the light gate of the
                        // shared resolve is not needed.
                        if (!StageLightEffectMath.MatchesLayer(in cue, in binding)
                            || !StageLightEffectMath.MatchesGroup(in cue, in binding)
                            || !StageLightEffectMath.MatchesLight(in cue, in binding))
                            continue;

                        bool suppress = StageLightEffectMath.IsNarrowEffectSuppressed(activeCues, i, in binding);
                        // Lookups return copies; each one is written back only if its value
                        // changes below.
                        var entity = entities[bindingIndex];
                        var baseState = baseStateLookup[entity];
                        var ltw = ltwLookup[entity];
                        var gpuEffect = gpuEffectLookup[entity];
                        var dirty = dirtyLookup[entity];
                        var resolved = resolvedLookup[entity];

                        // Starts from the resolved pose the full pass produced, so the base pose
                        // and earlier cues are kept and this cue adds to them.
                        float3 position = resolved.position;
                        var rotation = StageLightEffectMath.NormalizeQuaternion(resolved.rotation);
                        float3 scale = StageLightEffectMath.SanitizeScale(resolved.scale);
                        // A position with squared length at or below 1e-10 (length about 1e-5) is
                        // taken as not yet resolved, and the base pose is used instead.
                        if (math.lengthsq(position) <= 1e-10f)
                        {
                            position = baseState.position;
                            rotation = StageLightEffectMath.NormalizeQuaternion(baseState.rotation);
                            scale = StageLightEffectMath.SanitizeScale(baseState.scale);
                        }
                        // Unlike the shared resolve, the GPU parameters are not cleared, so values
                        // written by the full pass stay unless this cue overwrites them.
                        var updatedGpuEffect = gpuEffect;
                        bool useGpuStageLightEffects = preferGpuStageLightEffects != 0;

                        if (!suppress && cue.groupMotionEffect != StageLightMotionEffect.None)
                        {
                            if (useGpuStageLightEffects)
                            {
                                if (cue.groupMotionEffect == StageLightMotionEffect.CircleRotate)
                                {
                                    if (!StageLightEffectMath.TryWriteCircleRotateGpuParams(
                                            in cue, in binding, groups, lights, ref rotation, ref updatedGpuEffect))
                                        StageLightEffectMath.ApplyGroupMotion(in cue, in binding, motionTime, ref position, ref rotation);
                                }
                                else
                                    StageLightEffectMath.WriteMotionGpuParams(
                                        in cue, StageLightEffectMath.GetGroupPhaseIndex(in binding),
                                        StageLightEffectMath.GetGroupPhaseCount(in binding), ref updatedGpuEffect);
                            }
                            else
                            {
                                if (cue.groupMotionEffect == StageLightMotionEffect.CircleRotate
                                    && StageLightEffectMath.TryApplyCircleRotateByLightCenter(
                                        in cue, in binding, groups, lights, motionTime, ref rotation))
                                    ;
                                else
                                    StageLightEffectMath.ApplyGroupMotion(in cue, in binding, motionTime, ref position, ref rotation);
                            }
                        }

                        if (!suppress && cue.lightMotionEffect != StageLightMotionEffect.None)
                        {
                            if (useGpuStageLightEffects)
                                StageLightEffectMath.WriteMotionGpuParams(
                                    in cue, cue.lightMotionEffect,
                                    StageLightEffectMath.GetLightPhaseIndex(in binding),
                                    StageLightEffectMath.GetLightPhaseCount(in binding),
                                    ref updatedGpuEffect);
                            else
                                StageLightEffectMath.ApplyLightMotion(in cue, in binding, motionTime, ref position, ref rotation);
                        }

                        // Pattern effects ignore suppression here as in the shared resolve; the
                        // light match was already required above.
                        if (binding.typeLight == StageLightLightType.MultiBeam && cue.lightPatternEffect != StageLightPatternEffect.None)
                        {
                            if (useGpuStageLightEffects)
                                StageLightEffectMath.WritePatternGpuParams(
                                    in cue, StageLightEffectMath.GetLightPhaseIndex(in binding),
                                    StageLightEffectMath.GetLightPhaseCount(in binding), ref updatedGpuEffect);
                            else
                                StageLightEffectMath.ApplyLightPattern(in cue, in binding, motionTime, ref rotation);
                        }

                        var updatedLtw = float4x4.TRS(position, rotation, scale);
                        var dirtyFlags = VolumetricLightBeamEntity.BeamDirtyFlags.None;
                        // Same rule as the shared resolve: a known beam shape keeps this job from
                        // writing LocalToWorld.
                        bool skipWriteBack = resolved.shape != StageLightBeamShape.Unknown;
                        bool ltwChanged = false;

                        if (!skipWriteBack && !StageLightEffectMath.NearlyEqual(in ltw.Value, in updatedLtw))
                        {
                            ltw.Value = updatedLtw;
                            ltwChanged = true;
                            dirtyFlags |= VolumetricLightBeamEntity.BeamDirtyFlags.Transform
                                | VolumetricLightBeamEntity.BeamDirtyFlags.GpuPayload;
                        }

                        bool gpuEffectChanged = false;
                        if (!StageLightEffectMath.NearlyEqual(in gpuEffect, in updatedGpuEffect))
                        {
                            gpuEffect = updatedGpuEffect;
                            gpuEffectChanged = true;
                            dirtyFlags |= VolumetricLightBeamEntity.BeamDirtyFlags.GpuPayload;
                        }

                        // The dirty copy must be written back through the lookup, because it is a
                        // local value and not a ref.
                        if (dirtyFlags != VolumetricLightBeamEntity.BeamDirtyFlags.None)
                        {
                            dirty.flags |= dirtyFlags;
                            dirtyLookup[entity] = dirty;
                        }

                        // Writing the resolved pose back lets a later cue for the same entity
                        // build on this one's result.
                        if (!StageLightEffectMath.NearlyEqual(resolved.position, position)
                            || !StageLightEffectMath.NearlyEqual(resolved.rotation, rotation)
                            || !StageLightEffectMath.NearlyEqual(resolved.scale, scale))
                        {
                            resolved.position = position;
                            resolved.rotation = rotation;
                            resolved.scale = scale;
                            resolvedLookup[entity] = resolved;
                        }

                        // LocalToWorld and GPU data are written only when they changed, which
                        // avoids stores to unchanged components.
                        if (ltwChanged)
                            ltwLookup[entity] = ltw;
                        if (gpuEffectChanged)
                            gpuEffectLookup[entity] = gpuEffect;
                    }
                    while (directLightScopeHashToBindingIndex.TryGetNextValue(out bindingIndex, ref iterator));
                }
            }
        }

        [BurstCompile]
        private partial struct ResolveTransformJob : IJobEntity
        {
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            [ReadOnly] public NativeArray<StageLightGroupElement> groups;
            [ReadOnly] public NativeArray<StageLightLightElement> lights;
            public double elapsedSec;
            public byte hasEnabledPlayback;
            public byte preferGpuStageLightEffects;

            private void Execute(
                [ReadOnly] in StageLightBeamBinding binding,
                [ReadOnly] in StageLightBaseBeamState baseState,
                ref LocalToWorld ltw,
                ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect,
                ref VolumetricLightBeamEntity.BeamDirtyState dirty,
                ref StageLightResolvedBeamState resolved)
            {
                StageLightTransformResolverSystem.ResolveTransformForBeam(
                    activeCues, groups, lights, elapsedSec,
                    hasEnabledPlayback, preferGpuStageLightEffects,
                    in binding, in baseState,
                    ref ltw, ref gpuEffect, ref dirty, ref resolved);
            }
        }

        [BurstCompile]
        private struct StageLightScopeResolveTransformJob : IJob
        {
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            [ReadOnly] public NativeArray<StageLightGroupElement> groups;
            [ReadOnly] public NativeArray<StageLightLightElement> lights;
            [ReadOnly] public NativeArray<StageLightBeamElement> catalogBeams;
            /// <summary>
            /// x is the first catalog index and y the number of beams from there.
            /// </summary>
            [ReadOnly] public NativeArray<int2> scopeRanges;
            [ReadOnly] public ComponentLookup<StageLightBeamBinding> bindingLookup;
            [ReadOnly] public ComponentLookup<StageLightBaseBeamState> baseStateLookup;
            /// <summary>
            /// Safety-system checks are turned off for the written lookups; the job runs on one
            /// thread and touches each beam once through visited.
            /// </summary>
            [NativeDisableContainerSafetyRestriction]
            public ComponentLookup<LocalToWorld> ltwLookup;
            [NativeDisableContainerSafetyRestriction]
            public ComponentLookup<VolumetricLightBeamEntity.BeamStageLightGpuEffectData> gpuEffectLookup;
            [NativeDisableContainerSafetyRestriction]
            public ComponentLookup<VolumetricLightBeamEntity.BeamDirtyState> dirtyLookup;
            [NativeDisableContainerSafetyRestriction]
            public ComponentLookup<StageLightResolvedBeamState> resolvedLookup;
            /// <summary>
            /// Shared with ScheduleScopedTransformUpdate, which allocates it zeroed and disposes it
            /// after this job completes.
            /// </summary>
            public NativeArray<byte> visited;
            public double elapsedSec;

            public void Execute()
            {
                for (int rangeIndex = 0; rangeIndex < scopeRanges.Length; rangeIndex++)
                {
                    var range = scopeRanges[rangeIndex];
                    // Indices are clamped to the catalog: range (100, 50) with 120 beams gives
                    // start 100 and end min(120, 150) = 120, so beams 100 to 119 are visited.
                    int start = math.max(0, range.x);
                    int end = math.min(catalogBeams.Length, start + range.y);
                    for (int index = start; index < end; index++)
                    {
                        if (visited[index] != 0)
                            continue;

                        // Marked before the component checks, so a beam lacking components is not
                        // checked again from another range.
                        visited[index] = 1;
                        var beamEntity = catalogBeams[index].beamEntity;
                        // Catalog entries can point at entities without the full component set;
                        // those are skipped instead of being read.
                        if (!bindingLookup.HasComponent(beamEntity)
                            || !baseStateLookup.HasComponent(beamEntity)
                            || !ltwLookup.HasComponent(beamEntity)
                            || !gpuEffectLookup.HasComponent(beamEntity)
                            || !dirtyLookup.HasComponent(beamEntity)
                            || !resolvedLookup.HasComponent(beamEntity))
                            continue;

                        var binding = bindingLookup[beamEntity];
                        var baseState = baseStateLookup[beamEntity];
                        var ltw = ltwLookup[beamEntity];
                        var gpuEffect = gpuEffectLookup[beamEntity];
                        var dirty = dirtyLookup[beamEntity];
                        var resolved = resolvedLookup[beamEntity];
                        // Snapshots are taken because the shared resolve changes the local copies;
                        // comparing against them decides which lookups need a write.
                        var previousLtw = ltw;
                        var previousGpuEffect = gpuEffect;
                        var previousDirtyFlags = dirty.flags;
                        var previousResolved = resolved;

                        // Playback is passed as on and GPU effects as off, which matches how this
                        // path is reached: only when CPU time-based effects are in use.
                        StageLightTransformResolverSystem.ResolveTransformForBeam(
                            activeCues, groups, lights, elapsedSec, 1, 0,
                            in binding, in baseState, ref ltw, ref gpuEffect, ref dirty, ref resolved);

                        // Each component is written back only when it changed, using the same
                        // near-equality tests as the shared resolve.
                        if (!StageLightEffectMath.NearlyEqual(in previousLtw.Value, in ltw.Value))
                            ltwLookup[beamEntity] = ltw;
                        if (!StageLightEffectMath.NearlyEqual(in previousGpuEffect, in gpuEffect))
                            gpuEffectLookup[beamEntity] = gpuEffect;
                        if (previousDirtyFlags != dirty.flags)
                            dirtyLookup[beamEntity] = dirty;
                        if (!StageLightEffectMath.NearlyEqual(previousResolved.position, resolved.position)
                            || !StageLightEffectMath.NearlyEqual(previousResolved.rotation, resolved.rotation)
                            || !StageLightEffectMath.NearlyEqual(previousResolved.scale, resolved.scale))
                            resolvedLookup[beamEntity] = resolved;
                    }
                }
            }
        }
    }
}
