/*
 * Rewrites each stage-light beam's photometry colors and intensity, GPU effect parameters,
 * visibility flags and resolved color/intensity record from the singleton active cue set. OnUpdate
 * first decides whether any work is due by comparing the cue set's stable hash, a
 * catalog/beam-count context hash and two playback flags with the values stored on the last
 * working update. When work is due it schedules one of two jobs: a parallel full pass over every
 * beam, or a single-threaded pass over catalog beam ranges touched by time-animated cues. Both
 * jobs call ResolveColorIntensityForBeam, which rebuilds a beam's state from its base values. A
 * direct-light job can then be chained on the same dependency; it applies light-name cues on top
 * of the freshly written results.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// StageLight cue color/intensity host resolver.
    ///
    /// Active cues are often sparse: one layer/group/light cue can affect a handful of beams while the
    /// SoA world contains hundreds. The fast path therefore schedules a host worker only over the cue-scoped
    /// beam ranges instead of walking every beam and doing per-beam component lookups.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(StageLightTransformResolverSystem))]
    [UpdateAfter(typeof(BeamVisibilitySystem))]
    public partial struct StageLightColorIntensityResolverSystem : ISystem
    {
        /// <summary>
        /// These markers wrap only the scheduling calls, so they time the work done on the calling
        /// thread while scheduling, not the later execution of the jobs.
        /// </summary>
        private static readonly Unity.Profiling.ProfilerMarker s_FullPassJobMarker =
            new Unity.Profiling.ProfilerMarker("ColorIntensity.FullPassJob");
        private static readonly Unity.Profiling.ProfilerMarker s_DirectLightPathMarker =
            new Unity.Profiling.ProfilerMarker("ColorIntensity.DirectLightPath");
        private static readonly Unity.Profiling.ProfilerMarker s_ScopeUpdateMarker =
            new Unity.Profiling.ProfilerMarker("ColorIntensity.ScopeUpdate");

        /// <summary>
        /// Matches the entity that holds the cue set and its cue buffer. OnUpdate reads it through
        /// GetSingletonEntity, so it expects exactly one such entity.
        /// </summary>
        private EntityQuery m_ActiveCueQuery;
        /// <summary>
        /// Each beam must carry the full set of components that ResolveColorIntensityJob.Execute
        /// takes. The full pass is scheduled over this query, and its entity count feeds the
        /// context hash.
        /// </summary>
        private EntityQuery m_BeamQuery;
        /// <summary>
        /// Optional catalog singleton. When it matches nothing, the layer, group and beam arrays
        /// stay default, so the scoped path is not used and every pass is a full pass.
        /// </summary>
        private EntityQuery m_CatalogQuery;
        /// <summary>
        /// Each of these four holds the value seen on the last update that scheduled work. They are
        /// stored whether or not GPU stage-light effects are preferred. The change test in OnUpdate
        /// compares the current inputs against them.
        /// </summary>
        private int m_LastGpuActiveCueStableHash;
        private int m_LastGpuResolveContextHash;
        private byte m_LastGpuHasEnabledPlayback;
        private byte m_LastGpuShouldResetWhenDisabled;
        /// <summary>
        /// These two value-type caches are rebuilt lazily through RebuildIfNeeded and are disposed
        /// in OnDestroy.
        /// </summary>
        private StageLightDirectLightBindingCache m_DirectLightCache;
        private StageLightBeamScopeCache m_BeamScopeCache;

        /// <summary>
        /// No RequireForUpdate is registered, so OnUpdate runs every frame and checks for itself
        /// whether the queries are empty.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            m_ActiveCueQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightActiveCueSet>(),
                ComponentType.ReadOnly<StageLightActiveCueElement>());

            // The read-write components here are the ones the full pass and the lookup-based jobs
            // overwrite. Adding a component to the job signatures also means adding it here.
            m_BeamQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightBeamBinding>(),
                ComponentType.ReadOnly<StageLightBaseBeamState>(),
                ComponentType.ReadWrite<BeamPhotometry>(),
                ComponentType.ReadWrite<BeamStageLightGpuEffectData>(),
                ComponentType.ReadWrite<BeamRuntimeState>(),
                ComponentType.ReadWrite<BeamEffectVisibilityState>(),
                ComponentType.ReadWrite<BeamDirtyState>(),
                ComponentType.ReadWrite<StageLightResolvedBeamState>());

            // The catalog must carry its tag and all five catalog elements. An entity missing any
            // of them does not match, and the system then behaves as if no catalog exists.
            m_CatalogQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightCatalog>(),
                ComponentType.ReadOnly<StageLightLayerElement>(),
                ComponentType.ReadOnly<StageLightGroupElement>(),
                ComponentType.ReadOnly<StageLightLightElement>(),
                ComponentType.ReadOnly<StageLightBeamElement>());
        }

        /// <summary>
        /// Disposes the two caches that the direct-light path and the scoped path rebuild on
        /// demand.
        /// </summary>
        public void OnDestroy(ref SystemState state)
        {
            m_DirectLightCache.Dispose();
            m_BeamScopeCache.Dispose();
        }

        /// <summary>
        /// Steps in order: gate on the diagnostics toggle, the singleton and the playback flags;
        /// detect change; record the new inputs; optionally rebuild the direct-light cache;
        /// schedule either the full pass or the scoped pass; chain the direct-light job; report
        /// counts. Each job reads state.Dependency and replaces it, so the jobs run in that order.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            if (VolumetricLightBeamEntity.BeamRuntimeDiagnosticsToggles.DisableColorIntensityUpdates)
            {
                // Diagnostics mode: skip every color/intensity side effect.
                return;
            }

            // Returning here leaves the stored hashes untouched. When entities reappear, the
            // change test compares against whatever was stored before they went away.
            if (m_ActiveCueQuery.IsEmptyIgnoreFilter || m_BeamQuery.IsEmptyIgnoreFilter)
            {
                return;
            }

            // GetSingletonEntity throws if more than one entity matches the cue query.
            var cueEntity = m_ActiveCueQuery.GetSingletonEntity();
            var activeCueSet = state.EntityManager.GetComponentData<StageLightActiveCueSet>(cueEntity);
            // With playback off but shouldResetWhenDisabled set, the update goes on with
            // hasEnabledPlayback 0. ResolveColorIntensityForBeam then skips every cue and writes
            // base values, which restores the beams.
            if (activeCueSet.hasEnabledPlayback == 0 && activeCueSet.shouldResetWhenDisabled == 0)
            {
                return;
            }

            int beamEntityCount = m_BeamQuery.CalculateEntityCount();
            // Folds the beam count and the catalog identity into one int, so adding or removing
            // beams, or replacing the catalog, counts as a change and forces a full pass.
            int resolveContextHash = ComputeColorIntensityResolveContextHash(ref state, beamEntityCount, m_CatalogQuery);
            var preferGpuStageLightEffects = VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.ShouldUseGpuStageLightEffects();
            // In GPU mode this is always false. Time-varying effects then cause no per-frame CPU
            // work, because the resolver writes start time, duration and effect parameters into
            // BeamStageLightGpuEffectData instead of evaluating them.
            bool hasCpuTimeEffect = !preferGpuStageLightEffects && activeCueSet.hasCpuColorIntensityTimeEffect != 0;
            // Any one of the four inputs differing from the stored value marks the cue set as
            // changed. For example, toggling playback on with identical cues still sets this flag.
            bool activeCueChanged =
                m_LastGpuActiveCueStableHash != activeCueSet.activeCueStableHash ||
                m_LastGpuResolveContextHash != resolveContextHash ||
                m_LastGpuHasEnabledPlayback != activeCueSet.hasEnabledPlayback ||
                m_LastGpuShouldResetWhenDisabled != activeCueSet.shouldResetWhenDisabled;

            // With no change and no CPU-side time effect, the components already hold the result
            // of the last pass, so nothing is scheduled.
            if (!activeCueChanged && !hasCpuTimeEffect)
            {
                return;
            }

            // The new inputs are recorded before scheduling, so the next update compares against
            // this frame's values even if the jobs have not finished yet.
            m_LastGpuActiveCueStableHash = activeCueSet.activeCueStableHash;
            m_LastGpuResolveContextHash = resolveContextHash;
            m_LastGpuHasEnabledPlayback = activeCueSet.hasEnabledPlayback;
            m_LastGpuShouldResetWhenDisabled = activeCueSet.shouldResetWhenDisabled;

            // The array views the buffer's memory, and the scheduled jobs read it later. The cue
            // buffer must therefore keep its contents until the dependency completes.
            var activeCues = state.EntityManager.GetBuffer<StageLightActiveCueElement>(cueEntity, true).AsNativeArray();

            // These stay default (IsCreated false) when no catalog exists. useScopedUpdate below
            // tests catalogBeams.IsCreated for that reason.
            NativeArray<StageLightLayerElement> layers = default;
            NativeArray<StageLightGroupElement> groups = default;
            NativeArray<StageLightBeamElement> catalogBeams = default;
            StageLightCatalog catalogData = default;

            if (!m_CatalogQuery.IsEmptyIgnoreFilter)
            {
                var catalogEntity = m_CatalogQuery.GetSingletonEntity();
                catalogData = state.EntityManager.GetComponentData<StageLightCatalog>(catalogEntity);
                layers = state.EntityManager.GetBuffer<StageLightLayerElement>(catalogEntity, true).AsNativeArray();
                groups = state.EntityManager.GetBuffer<StageLightGroupElement>(catalogEntity, true).AsNativeArray();
                catalogBeams = state.EntityManager.GetBuffer<StageLightBeamElement>(catalogEntity, true).AsNativeArray();
            }

            // Direct-light work needs enabled playback as well as a cue carrying a direct light
            // hash. With playback off, the full pass alone restores base state.
            bool hasDirectLightWork = activeCueSet.hasEnabledPlayback != 0 && activeCueSet.hasDirectLightHashCue != 0;
            int directLightResolvedCount = 0;
            if (hasDirectLightWork)
            {
                using (s_DirectLightPathMarker.Auto())
                {
                    // Refreshes the scope-hash-to-binding index that the direct-light job reads.
                    m_DirectLightCache.RebuildIfNeeded(ref state, m_BeamQuery, m_CatalogQuery);
                    // This is only the figure reported at the end. With diagnostics on, it counts
                    // cue matches and warns about missing bindings; otherwise it is the cache's
                    // binding count.
                    directLightResolvedCount = StageLightDirectLightBindingCache.RuntimeEnableDirectLightBindingDiagnostics
                        ? m_DirectLightCache.CountMatchesAndWarnMissing(activeCues)
                        : m_DirectLightCache.bindingCount;
                }
            }

            bool useScopedUpdate = catalogBeams.IsCreated && catalogBeams.Length > 0;
            // A changed cue set or context needs every beam reset, because beams that left a cue's
            // scope must go back to base. The full pass also runs whenever there is no catalog to
            // scope by, and whenever direct-light work stacks on the stored results.
            if (activeCueChanged || !useScopedUpdate || hasDirectLightWork)
            {
                // A full pass touches every beam in the query, so the reported count becomes the
                // beam entity count and replaces the direct-light figure.
                directLightResolvedCount = beamEntityCount;
                // The job carries only cue and timing inputs; all per-beam data comes from the
                // query's components.
                var job = new ResolveColorIntensityJob
                {
                    activeCues = activeCues,
                    elapsedSec = activeCueSet.elapsedTimeSec,
                    hasEnabledPlayback = activeCueSet.hasEnabledPlayback,
                    preferGpuStageLightEffects = preferGpuStageLightEffects ? (byte)1 : (byte)0
                };
                using (s_FullPassJobMarker.Auto())
                {
                    // ScheduleParallel splits the query's chunks across worker threads. Each
                    // Execute call writes only its own entity's components.
                    state.Dependency = job.ScheduleParallel(m_BeamQuery, state.Dependency);
                }
            }
            else if (hasCpuTimeEffect)
            {
                // Reached only when nothing changed, a catalog exists, no direct-light work is due
                // and a CPU time effect is active. Only beams inside the ranges of time-animated
                // cues are re-resolved. The return value replaces the reported count.
                directLightResolvedCount = ScheduleScopedColorIntensityUpdate(
                    ref state,
                    activeCues,
                    in catalogData,
                    layers,
                    groups,
                    catalogBeams,
                    activeCueSet.elapsedTimeSec,
                    activeCueSet.hasEnabledPlayback,
                    preferGpuStageLightEffects);
            }

            // This job is chained after whichever pass ran above and seeds from the resolved and
            // photometry values that pass wrote. Because hasDirectLightWork always forces a full
            // pass, each frame it starts from reset values. For example, a stored intensityScale
            // of 0.5 and a cue scale of 0.5 give 0.25, rather than 0.125 on a second frame.
            if (hasDirectLightWork)
            {
                using (s_DirectLightPathMarker.Auto())
                {
                    // The cache's index, entity array and binding array are passed directly. The
                    // job uses bindingIndex as a shared position into entities and bindings.
                    var directLightJob = new StageLightDirectLightColorIntensityJob
                    {
                        activeCues = activeCues,
                        directLightScopeHashToBindingIndex = m_DirectLightCache.directLightScopeHashToBindingIndex,
                        entities = m_DirectLightCache.entities,
                        bindings = m_DirectLightCache.bindings,
                        baseStateLookup = state.GetComponentLookup<StageLightBaseBeamState>(true),
                        photoLookup = state.GetComponentLookup<BeamPhotometry>(false),
                        gpuEffectLookup = state.GetComponentLookup<BeamStageLightGpuEffectData>(false),
                        runtimeLookup = state.GetComponentLookup<BeamRuntimeState>(false),
                        effectVisibilityLookup = state.GetComponentLookup<BeamEffectVisibilityState>(false),
                        dirtyLookup = state.GetComponentLookup<BeamDirtyState>(false),
                        resolvedLookup = state.GetComponentLookup<StageLightResolvedBeamState>(false),
                        elapsedSec = activeCueSet.elapsedTimeSec,
                        preferGpuStageLightEffects = preferGpuStageLightEffects ? (byte)1 : (byte)0
                    };
                    // Single-threaded Schedule: the job writes through ComponentLookup at
                    // arbitrary entities, and one cue's write must be visible to the next cue for
                    // the same beam.
                    state.Dependency = directLightJob.Schedule(state.Dependency);
                }
            }

            // Reports how many beams this update's color/intensity work covered, using the figure
            // chosen on the path above.
            VolumetricLightBeamEntity.BeamPerfInstrumentationRuntime.ReportStageDirtyProducers(0, directLightResolvedCount, 0, 0);
        }

        /// <summary>
        /// Collects (start, length) ranges into catalogBeams for every time-animated, non-direct
        /// cue, then schedules StageLightScopeResolveColorIntensityJob over them. It returns the
        /// summed range sizes, or 0 when no cue yields a range.
        /// </summary>
        private int ScheduleScopedColorIntensityUpdate(
            ref SystemState state,
            NativeArray<StageLightActiveCueElement> activeCues,
            in StageLightCatalog catalogData,
            NativeArray<StageLightLayerElement> layers,
            NativeArray<StageLightGroupElement> groups,
            NativeArray<StageLightBeamElement> catalogBeams,
            double elapsedSec,
            byte hasEnabledPlayback,
            bool preferGpuStageLightEffects)
        {
            // The scope cache is keyed to the catalog version, so a new catalog layout rebuilds
            // the layer and group ranges before they are used.
            m_BeamScopeCache.RebuildIfNeeded(layers, groups, catalogData.version);

            // The list is disposed on the early return below when empty; otherwise its disposal is
            // chained after the job.
            var scopeRanges = new NativeList<int2>(Allocator.TempJob);
            int scopedRangeBeamCount = 0;

            for (int i = 0; i < activeCues.Length; ++i)
            {
                var cueElement = activeCues[i].cue;
                // Cues with a direct light hash are skipped, as ResolveColorIntensityForBeam skips
                // them too. Cues whose color and intensity do not vary with time add no range, so
                // beams touched only by static cues keep the values of the last full pass.
                if (cueElement.targetLightIdHash != 0 || !StageLightEffectMath.HasColorIntensityTimeEffect(in cueElement))
                {
                    continue;
                }

                // A group target is checked before a layer target. A cue with neither covers the
                // whole catalog.
                if (StageLightEffectMath.HasSpecificGroupTarget(in cueElement))
                {
                    // AddGroupScopeRanges appends ranges and returns the number of beams they
                    // cover, which is added to the running count.
                    scopedRangeBeamCount += m_BeamScopeCache.AddGroupScopeRanges(scopeRanges, in cueElement, groups);
                }
                else if (StageLightEffectMath.HasSpecificLayerTarget(in cueElement))
                {
                    scopedRangeBeamCount += m_BeamScopeCache.AddLayerScopeRanges(scopeRanges, in cueElement, layers);
                }
                else
                {
                    // The range is (start, length), so (0, 300) covers beams 0 to 299 of a
                    // 300-beam catalog. The count is assigned rather than added, since this range
                    // already covers every beam. Overlapping ranges are resolved once each through
                    // the visited array.
                    scopeRanges.Add(new int2(0, catalogBeams.Length));
                    scopedRangeBeamCount = catalogBeams.Length;
                }
            }

            // No time-animated scoped cue exists. No job is scheduled, the list is freed at once,
            // and 0 beams are reported.
            if (scopeRanges.Length == 0)
            {
                scopeRanges.Dispose();
                return 0;
            }

            // The NativeArray is zero-cleared by default and has one byte per catalog beam. A beam
            // reached by several overlapping ranges is therefore resolved only the first time.
            var visited = new NativeArray<byte>(catalogBeams.Length, Allocator.TempJob);
            // Component lookups are taken here on the main thread, with read-only access for
            // binding and base state and read-write access for the written components.
            var scopeJob = new StageLightScopeResolveColorIntensityJob
            {
                activeCues = activeCues,
                catalogBeams = catalogBeams,
                scopeRanges = scopeRanges.AsArray(),
                bindingLookup = state.GetComponentLookup<StageLightBeamBinding>(true),
                baseStateLookup = state.GetComponentLookup<StageLightBaseBeamState>(true),
                photoLookup = state.GetComponentLookup<BeamPhotometry>(false),
                gpuEffectLookup = state.GetComponentLookup<BeamStageLightGpuEffectData>(false),
                runtimeLookup = state.GetComponentLookup<BeamRuntimeState>(false),
                effectVisibilityLookup = state.GetComponentLookup<BeamEffectVisibilityState>(false),
                dirtyLookup = state.GetComponentLookup<BeamDirtyState>(false),
                resolvedLookup = state.GetComponentLookup<StageLightResolvedBeamState>(false),
                visited = visited,
                elapsedSec = elapsedSec,
                hasEnabledPlayback = hasEnabledPlayback,
                preferGpuStageLightEffects = preferGpuStageLightEffects ? (byte)1 : (byte)0
            };
            using (s_ScopeUpdateMarker.Auto())
            {
                // Runs as one IJob so that the shared visited array and the lookups are used from
                // a single thread.
                state.Dependency = scopeJob.Schedule(state.Dependency);
            }
            // Both temporary containers are disposed with the job's dependency, so they are freed
            // only after the job has finished with them.
            state.Dependency = visited.Dispose(state.Dependency);
            state.Dependency = scopeRanges.Dispose(state.Dependency);
            return scopedRangeBeamCount;
        }

        /// <summary>
        /// Multiply-by-397 and xor hash, starting at 17. With no catalog and 0 beams it yields
        /// 17*397 ^ 0 = 6749. With a catalog it also mixes in version, sourceHash and beamCount, so
        /// a change in any of them alters the result. Integer products wrap in C#'s default
        /// unchecked context.
        /// </summary>
        private static int ComputeColorIntensityResolveContextHash(
            ref SystemState state,
            int beamEntityCount,
            EntityQuery catalogQuery)
        {
            int hash = 17;
            hash = (hash * 397) ^ beamEntityCount;

            if (!catalogQuery.IsEmptyIgnoreFilter)
            {
                var catalogEntity = catalogQuery.GetSingletonEntity();
                var catalog = state.EntityManager.GetComponentData<StageLightCatalog>(catalogEntity);
                hash = (hash * 397) ^ catalog.version;
                hash = (hash * 397) ^ catalog.sourceHash;
                hash = (hash * 397) ^ catalog.beamCount;
            }

            return hash;
        }

        /// <summary>
        /// Rebuilds one beam from its base state: it folds every matching non-direct cue in array
        /// order, multiplies the group, light and shape scales, then writes each component group
        /// only when it differs by more than NearlyEqual's tolerance. Changed groups OR their dirty
        /// flags into dirty.flags, and existing flags are never cleared here.
        /// </summary>
        private static void ResolveColorIntensityForBeam(
            NativeArray<StageLightActiveCueElement> activeCues,
            double elapsedSec,
            byte hasEnabledPlayback,
            byte preferGpuStageLightEffects,
            in StageLightBeamBinding binding,
            in StageLightBaseBeamState baseState,
            ref BeamPhotometry photo,
            ref BeamStageLightGpuEffectData gpuEffect,
            ref BeamRuntimeState runtime,
            ref BeamEffectVisibilityState effectVisibility,
            ref BeamDirtyState dirty,
            ref StageLightResolvedBeamState resolved)
        {
            // Seeded from base so that a beam no cue matches is restored to its base color and a
            // scale of 1.
            var colorLinear = baseState.colorFlatLinear;
            float intensityScale = 1f;
            byte beamAffected = 0;
            var colorOwner = StageLightEffectOwner.None;
            var intensityOwner = StageLightEffectOwner.None;
            var colorApplyTarget = StageLightApplyTarget.None;
            var intensityApplyTarget = StageLightApplyTarget.None;
            // Photometry targets start at base too. In GPU mode they are never overwritten, so
            // photometry keeps the base colors, and effect colors reach the beam only through the
            // GPU effect payload.
            var resolvedFlatColor = baseState.colorFlatLinear;
            var resolvedGradient0 = baseState.gradientColor0;
            var resolvedGradient1 = baseState.gradientColor1;
            var resolvedGradient2 = baseState.gradientColor2;
            var resolvedGradient3 = baseState.gradientColor3;
            float resolvedIntensityInside = baseState.intensityInside;
            float resolvedIntensityOutside = baseState.intensityOutside;
            float resolvedIntensityMultiplier = baseState.intensityMultiplier;
            // The GPU payload is copied and only its effect fields are zeroed. Fields no matching
            // cue sets are cleared each pass, while any other fields of the struct carry over
            // unchanged.
            var resolvedGpuEffect = gpuEffect;
            resolvedGpuEffect.colorAAndStartTime = float4.zero;
            resolvedGpuEffect.colorBAndDuration = float4.zero;
            resolvedGpuEffect.colorEffectParams = float4.zero;
            resolvedGpuEffect.intensityEffectParams0 = float4.zero;
            resolvedGpuEffect.intensityEffectParams1 = float4.zero;
            resolvedGpuEffect.lightIntensityEffectParams0 = float4.zero;
            resolvedGpuEffect.lightIntensityEffectParams1 = float4.zero;
            bool preferGpuEffects = preferGpuStageLightEffects != 0;
            // These two scales are overwritten, not multiplied, by each matching cue. Two matching
            // group-intensity cues yielding 0.5 and then 0.8 leave 0.8.
            float colorIntensityScale = 1f;
            float lightIntensityScale = 1f;
            // Shape multiplier of the last matched cue that targets a specific shape; 1 when none does.
            float geometryScale = 1f;
            // These flags decide the reported intensity owner after the loop, whatever order the
            // cues came in.
            byte groupIntensityApplied = 0;
            byte lightIntensityApplied = 0;

            // With playback off the cue loop is skipped entirely, so every value stays at base and
            // effect visibility falls back to defaultEffectVisible.
            if (hasEnabledPlayback != 0)
            {
                for (int i = 0; i < activeCues.Length; ++i)
                {
                    var activeCue = activeCues[i];
                    var cue = activeCue.cue;
                    // Direct-light-name cues are left to StageLightDirectLightColorIntensityJob,
                    // so they do not apply here twice.
                    if (cue.targetLightIdHash != 0)
                    {
                        continue;
                    }

                    // Layer and group matches are hard filters. A cue failing either has no effect
                    // on this beam, not even on visibility.
                    if (!StageLightEffectMath.MatchesLayer(in cue, in binding))
                    {
                        continue;
                    }

                    if (!StageLightEffectMath.MatchesGroup(in cue, in binding))
                    {
                        continue;
                    }

                    // Suppression is decided from cue i's position in the whole active cue array,
                    // so the outcome for one cue can depend on the other cues present.
                    if (StageLightEffectMath.IsNarrowEffectSuppressed(activeCues, i, in binding))
                    {
                        continue;
                    }

                    // A cue without a specific light target evaluates its group effects on every
                    // beam passing the layer and group filters. One with a specific light target
                    // evaluates them only on matched lights. Light-level effects always require
                    // lightMatched.
                    bool lightMatched = StageLightEffectMath.MatchesLight(in cue, in binding);
                    bool shouldEvaluateLightColor = !StageLightEffectMath.HasSpecificLightTarget(in cue) || lightMatched;
                    // Normalized time is computed per cue from that cue's own timing and the
                    // shared elapsed seconds.
                    float normalizedTime = StageLightEffectMath.ResolveNormalizedTime(in activeCue, elapsedSec);
                    // Only a light-matched cue with a known shape sets the geometry multiplier,
                    // and a later such cue replaces an earlier one.
                    if (lightMatched && cue.targetShape != StageLightBeamShape.Unknown)
                    {
                        geometryScale = StageLightEffectMath.GetShapeIntensityMultiplier(cue.targetShape);
                    }

                    // beamAffected is never reset within the loop, so one affecting cue makes the
                    // effect visible.
                    if (StageLightEffectMath.CueAffectsBeam(in cue, in binding, lightMatched))
                    {
                        beamAffected = 1;
                    }

                    // Within one cue a group color effect takes precedence over a light color
                    // effect (else-if). Across cues, the last matching cue with any color effect
                    // sets the color.
                    if (shouldEvaluateLightColor && cue.groupColorEffect != StageLightColorEffect.None)
                    {
                        int phaseIndex = StageLightEffectMath.GetGroupPhaseIndex(in binding);
                        int phaseCount = StageLightEffectMath.GetGroupPhaseCount(in binding);
                        var evaluatedColor = StageLightEffectMath.EvaluateColor(
                            cue.groupColorEffect,
                            normalizedTime,
                            phaseIndex,
                            phaseCount,
                            binding.lightStableKey,
                            cue.groupColorA,
                            cue.groupColorB,
                            cue.groupRandomSeed);
                        // In GPU mode the CPU color is the evaluated color only for random
                        // effects, which need a per-beam result; otherwise it is colorA, the
                        // effect's first color, and the animation is left to the GPU parameters.
                        var randomGroupColor = StageLightEffectMath.IsRandomColorEffect(cue.groupColorEffect) ? evaluatedColor : cue.groupColorA;
                        colorLinear = preferGpuEffects ? randomGroupColor : evaluatedColor;
                        // Only the CPU path writes the evaluated color into the flat color and all
                        // four gradient slots, giving the beam one uniform color.
                        if (!preferGpuEffects)
                        {
                            resolvedFlatColor = colorLinear;
                            resolvedGradient0 = colorLinear;
                            resolvedGradient1 = colorLinear;
                            resolvedGradient2 = colorLinear;
                            resolvedGradient3 = colorLinear;
                        }
                        else
                        {
                            // The random domain is keyed by phase position and
                            // binding.lightStableKey, so StableRandom01 returns the same value for
                            // the same light and seed on every pass.
                            int groupRandomDomainKey = StageLightEffectMath.GetRandomDomainKey(phaseIndex, phaseCount, binding.lightStableKey);
                            // Layout: colorAAndStartTime holds colorA.rgb and the start time,
                            // colorBAndDuration holds colorB.rgb and the signed duration, and
                            // colorEffectParams holds (effect as float, phase index, phase count,
                            // stable random 0..1).
                            resolvedGpuEffect.colorAAndStartTime.xyz = randomGroupColor.xyz;
                            resolvedGpuEffect.colorAAndStartTime.w = StageLightEffectMath.GetEffectiveStartTimeSec(in cue);
                            resolvedGpuEffect.colorBAndDuration.xyz = cue.groupColorB.xyz;
                            resolvedGpuEffect.colorBAndDuration.w = StageLightEffectMath.GetSignedDurationSec(in cue);
                            resolvedGpuEffect.colorEffectParams = new float4(
                                (float)cue.groupColorEffect,
                                phaseIndex,
                                phaseCount,
                                StageLightEffectMath.StableRandom01(groupRandomDomainKey, cue.groupRandomSeed));
                        }
                        colorOwner = StageLightEffectOwner.Group;
                        colorApplyTarget = StageLightApplyTarget.Light;
                    }
                    else if (lightMatched && cue.lightColorEffect != StageLightColorEffect.None)
                    {
                        // The light-level branch uses the light phase values and
                        // binding.beamStableKey, whereas the group branch uses group phases and
                        // binding.lightStableKey.
                        int phaseIndex = StageLightEffectMath.GetLightPhaseIndex(in binding);
                        int phaseCount = StageLightEffectMath.GetLightPhaseCount(in binding);
                        var evaluatedColor = StageLightEffectMath.EvaluateColor(
                            cue.lightColorEffect,
                            normalizedTime,
                            phaseIndex,
                            phaseCount,
                            binding.beamStableKey,
                            cue.lightColorA,
                            cue.lightColorB,
                            cue.lightRandomSeed);
                        var randomLightColor = StageLightEffectMath.IsRandomColorEffect(cue.lightColorEffect) ? evaluatedColor : cue.lightColorA;
                        colorLinear = preferGpuEffects ? randomLightColor : evaluatedColor;
                        if (!preferGpuEffects)
                        {
                            resolvedFlatColor = colorLinear;
                            resolvedGradient0 = colorLinear;
                            resolvedGradient1 = colorLinear;
                            resolvedGradient2 = colorLinear;
                            resolvedGradient3 = colorLinear;
                        }
                        else
                        {
                            // Keyed by binding.beamStableKey, so the stable random value for this
                            // branch is per beam, not per light.
                            int lightRandomDomainKey = StageLightEffectMath.GetRandomDomainKey(phaseIndex, phaseCount, binding.beamStableKey);
                            resolvedGpuEffect.colorAAndStartTime.xyz = randomLightColor.xyz;
                            resolvedGpuEffect.colorAAndStartTime.w = StageLightEffectMath.GetEffectiveStartTimeSec(in cue);
                            resolvedGpuEffect.colorBAndDuration.xyz = cue.lightColorB.xyz;
                            resolvedGpuEffect.colorBAndDuration.w = StageLightEffectMath.GetSignedDurationSec(in cue);
                            resolvedGpuEffect.colorEffectParams = new float4(
                                (float)cue.lightColorEffect,
                                phaseIndex,
                                phaseCount,
                                StageLightEffectMath.StableRandom01(lightRandomDomainKey, cue.lightRandomSeed));
                        }
                        // A light-level color reports the Light owner with the Beam apply target,
                        // against Group and Light for the group branch.
                        colorOwner = StageLightEffectOwner.Light;
                        colorApplyTarget = StageLightApplyTarget.Beam;
                    }

                    // Group intensity is evaluated under the same light-target rule as group
                    // color, through shouldEvaluateLightColor.
                    if (shouldEvaluateLightColor && cue.groupIntensityEffect != StageLightIntensityEffect.None)
                    {
                        int phaseIndex = StageLightEffectMath.GetGroupPhaseIndex(in binding);
                        int phaseCount = StageLightEffectMath.GetGroupPhaseCount(in binding);
                        // The range is sanitized before use: min is at least 0 and max at least
                        // min. For example, min 0.6 with max 0.3 becomes 0.6 to 0.6, and min -0.2
                        // with max 0.1 becomes 0 to 0.1.
                        float minIntensity = math.max(0f, cue.groupMinIntensity);
                        float maxIntensity = math.max(minIntensity, cue.groupMaxIntensity);
                        // The GPU path uses a time-independent scale from
                        // GetGpuStableIntensityScale, and the time-based shape is carried in the
                        // packed intensity parameters instead.
                        colorIntensityScale = preferGpuEffects
                            ? StageLightEffectMath.GetGpuStableIntensityScale(cue.groupIntensityEffect, minIntensity, maxIntensity)
                            : StageLightEffectMath.EvaluateIntensity(
                                cue.groupIntensityEffect,
                                normalizedTime,
                                phaseIndex,
                                phaseCount,
                                minIntensity,
                                maxIntensity);
                        if (preferGpuEffects)
                        {
                            // Layout: intensityEffectParams0 holds (effect, phase index, phase
                            // count, min), and intensityEffectParams1 holds (max, start time,
                            // signed duration, 0).
                            resolvedGpuEffect.intensityEffectParams0 = new float4(
                                (float)cue.groupIntensityEffect,
                                phaseIndex,
                                phaseCount,
                                minIntensity);
                            resolvedGpuEffect.intensityEffectParams1 = new float4(
                                maxIntensity,
                                StageLightEffectMath.GetEffectiveStartTimeSec(in cue),
                                StageLightEffectMath.GetSignedDurationSec(in cue),
                                0f);
                        }
                        groupIntensityApplied = 1;
                        intensityOwner = StageLightEffectOwner.Group;
                        intensityApplyTarget = StageLightApplyTarget.Light;
                    }

                    if (lightMatched && cue.lightIntensityEffect != StageLightIntensityEffect.None)
                    {
                        int phaseIndex = StageLightEffectMath.GetLightPhaseIndex(in binding);
                        int phaseCount = StageLightEffectMath.GetLightPhaseCount(in binding);
                        // Start and end are each clamped to at least 0 but not ordered, so a
                        // falling ramp such as start 1 and end 0 is kept.
                        float start = math.max(0f, cue.lightIntensityStart);
                        float end = math.max(0f, cue.lightIntensityEnd);
                        lightIntensityScale = preferGpuEffects
                            ? StageLightEffectMath.GetGpuStableIntensityScale(cue.lightIntensityEffect, start, end)
                            : StageLightEffectMath.EvaluateIntensity(
                                cue.lightIntensityEffect,
                                normalizedTime,
                                phaseIndex,
                                phaseCount,
                                start,
                                end);
                        if (preferGpuEffects)
                        {
                            // Same layout as the group intensity parameters, with start and end in
                            // place of min and max, written to the separate lightIntensity fields.
                            resolvedGpuEffect.lightIntensityEffectParams0 = new float4(
                                (float)cue.lightIntensityEffect,
                                phaseIndex,
                                phaseCount,
                                start);
                            resolvedGpuEffect.lightIntensityEffectParams1 = new float4(
                                end,
                                StageLightEffectMath.GetEffectiveStartTimeSec(in cue),
                                StageLightEffectMath.GetSignedDurationSec(in cue),
                                0f);
                        }
                        lightIntensityApplied = 1;
                        intensityOwner = StageLightEffectOwner.Light;
                        intensityApplyTarget = StageLightApplyTarget.Beam;
                    }
                }
            }

            // The scales combine multiplicatively. Group 0.5, light 0.8 and geometry 1 give 0.4,
            // which on the CPU path turns a base multiplier of 2 into 0.8.
            intensityScale = colorIntensityScale * lightIntensityScale * geometryScale;

            // Inside and outside intensities are always taken from base; only the multiplier
            // carries cue scaling.
            resolvedIntensityInside = baseState.intensityInside;
            resolvedIntensityOutside = baseState.intensityOutside;
            // In GPU mode the photometry multiplier stays at base, and the scale appears only in
            // the resolved state and the packed GPU parameters.
            resolvedIntensityMultiplier = preferGpuEffects
                ? baseState.intensityMultiplier
                : baseState.intensityMultiplier * intensityScale;

            // A light-intensity effect wins over a group-intensity one for owner/apply target reporting.
            if (lightIntensityApplied != 0)
            {
                // Either flag can be set by a cue earlier in the array than the one whose owner
                // was recorded last in the loop, so the owner is settled here.
                intensityOwner = StageLightEffectOwner.Light;
                intensityApplyTarget = StageLightApplyTarget.Beam;
            }
            else if (groupIntensityApplied != 0)
            {
                intensityOwner = StageLightEffectOwner.Group;
                intensityApplyTarget = StageLightApplyTarget.Light;
            }

            BeamDirtyFlags runtimeDirtyFlags = BeamDirtyFlags.None;
            // With playback on, visibility is driven solely by whether a cue affected the beam.
            // With playback off, it returns to the beam's default.
            byte targetEffectVisible = hasEnabledPlayback != 0
                ? (beamAffected != 0 ? (byte)1 : (byte)0)
                : effectVisibility.defaultEffectVisible;
            bool visibilityChanged = effectVisibility.effectVisible != targetEffectVisible;
            bool effectVisible = targetEffectVisible != 0;
            if (visibilityChanged)
            {
                effectVisibility.effectVisible = targetEffectVisible;
                runtimeDirtyFlags |= BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
            }
            // Every pass forces runtime visibility on, and it is marked dirty only when the value
            // actually flips.
            if (runtime.isVisible != true)
            {
                runtime.isVisible = true;
                runtimeDirtyFlags |= BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
            }

            // NearlyEqual keeps tiny float differences from producing Color or GpuPayload dirty
            // flags, and so from needless GPU uploads.
            if (!StageLightEffectMath.NearlyEqual(photo.colorFlatLinear, resolvedFlatColor) ||
                !StageLightEffectMath.NearlyEqual(photo.gradientColor0, resolvedGradient0) ||
                !StageLightEffectMath.NearlyEqual(photo.gradientColor1, resolvedGradient1) ||
                !StageLightEffectMath.NearlyEqual(photo.gradientColor2, resolvedGradient2) ||
                !StageLightEffectMath.NearlyEqual(photo.gradientColor3, resolvedGradient3))
            {
                photo.colorFlatLinear = resolvedFlatColor;
                photo.gradientColor0 = resolvedGradient0;
                photo.gradientColor1 = resolvedGradient1;
                photo.gradientColor2 = resolvedGradient2;
                photo.gradientColor3 = resolvedGradient3;
                runtimeDirtyFlags |= BeamDirtyFlags.Color | BeamDirtyFlags.GpuPayload;
            }

            if (!StageLightEffectMath.NearlyEqual(photo.intensityInside, resolvedIntensityInside) ||
                !StageLightEffectMath.NearlyEqual(photo.intensityOutside, resolvedIntensityOutside) ||
                !StageLightEffectMath.NearlyEqual(photo.intensityMultiplier, resolvedIntensityMultiplier))
            {
                photo.intensityInside = resolvedIntensityInside;
                photo.intensityOutside = resolvedIntensityOutside;
                photo.intensityMultiplier = resolvedIntensityMultiplier;
                runtimeDirtyFlags |= BeamDirtyFlags.Intensity | BeamDirtyFlags.GpuPayload;
            }

            // The whole GPU effect struct is compared, so a change in any effect field raises only
            // the GpuPayload flag.
            if (!StageLightEffectMath.NearlyEqual(in gpuEffect, in resolvedGpuEffect))
            {
                gpuEffect = resolvedGpuEffect;
                runtimeDirtyFlags |= BeamDirtyFlags.GpuPayload;
            }

            // Flags are ORed in, never cleared, so flags set by other systems or earlier passes
            // survive until their consumer clears them.
            if (runtimeDirtyFlags != BeamDirtyFlags.None)
            {
                dirty.flags |= runtimeDirtyFlags;
            }

            // A beam whose effect is hidden records a scale of 0. The direct-light job treats any
            // scale of 0 or below as 1 when it seeds from this state.
            float resolvedIntensityScale = effectVisible ? intensityScale : 0f;
            // The resolved record is compared field by field and written as a whole. No dirty flag
            // is tied to it.
            if (!StageLightEffectMath.NearlyEqual(resolved.colorLinear, colorLinear) ||
                !StageLightEffectMath.NearlyEqual(resolved.intensityScale, resolvedIntensityScale) ||
                resolved.colorOwner != colorOwner ||
                resolved.intensityOwner != intensityOwner ||
                resolved.colorApplyTarget != colorApplyTarget ||
                resolved.intensityApplyTarget != intensityApplyTarget)
            {
                resolved.colorLinear = colorLinear;
                resolved.intensityScale = resolvedIntensityScale;
                resolved.colorOwner = colorOwner;
                resolved.intensityOwner = intensityOwner;
                resolved.colorApplyTarget = colorApplyTarget;
                resolved.intensityApplyTarget = intensityApplyTarget;
            }
        }

        [BurstCompile]
        private partial struct ResolveColorIntensityJob : IJobEntity
        {
            /// <summary>
            /// The cue array is shared read-only by every worker thread running this job.
            /// </summary>
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            public double elapsedSec;
            public byte hasEnabledPlayback;
            public byte preferGpuStageLightEffects;

            /// <summary>
            /// Each parameter is a component in m_BeamQuery, which this job is scheduled over. The
            /// call is forwarded unchanged to the shared per-beam resolver.
            /// </summary>
            private void Execute(
                in StageLightBeamBinding binding,
                in StageLightBaseBeamState baseState,
                ref BeamPhotometry photo,
                ref BeamStageLightGpuEffectData gpuEffect,
                ref BeamRuntimeState runtime,
                ref BeamEffectVisibilityState effectVisibility,
                ref BeamDirtyState dirty,
                ref StageLightResolvedBeamState resolved)
            {
                ResolveColorIntensityForBeam(
                    activeCues,
                    elapsedSec,
                    hasEnabledPlayback,
                    preferGpuStageLightEffects,
                    in binding,
                    in baseState,
                    ref photo,
                    ref gpuEffect,
                    ref runtime,
                    ref effectVisibility,
                    ref dirty,
                    ref resolved);
            }
        }

        /// <summary>
        /// Direct light name cues already have a built light/scope binding. Update only those matching
        /// beams instead of systematically executing every beam's light/layer/group match predicate.
        /// </summary>
        [BurstCompile]
        private struct StageLightDirectLightColorIntensityJob : IJob
        {
            /// <summary>
            /// The fields below are inputs for the chained direct-light pass. The lookups are
            /// written at entities taken from the cache's binding arrays.
            /// </summary>
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            /// <summary>
            /// Maps a direct-light scope hash to one or more indices. The same index selects the
            /// entity in entities and its binding in bindings.
            /// </summary>
            [ReadOnly] public NativeParallelMultiHashMap<int, int> directLightScopeHashToBindingIndex;
            [ReadOnly] public NativeArray<Entity> entities;
            [ReadOnly] public NativeArray<StageLightBeamBinding> bindings;
            [ReadOnly] public ComponentLookup<StageLightBaseBeamState> baseStateLookup;
            public ComponentLookup<BeamPhotometry> photoLookup;
            public ComponentLookup<BeamStageLightGpuEffectData> gpuEffectLookup;
            public ComponentLookup<BeamRuntimeState> runtimeLookup;
            public ComponentLookup<BeamEffectVisibilityState> effectVisibilityLookup;
            public ComponentLookup<BeamDirtyState> dirtyLookup;
            public ComponentLookup<StageLightResolvedBeamState> resolvedLookup;
            public double elapsedSec;
            public byte preferGpuStageLightEffects;

            /// <summary>
            /// Cues are processed in array order, and each match is written back through the
            /// lookups at once. A later cue hitting the same beam in this run therefore seeds from
            /// the earlier cue's result.
            /// </summary>
            public void Execute()
            {
                for (int c = 0; c < activeCues.Length; ++c)
                {
                    var ac = activeCues[c];
                    // Only direct-light-name cues (targetLightIdHash != 0) reach this hash index.
                    var cue = ac.cue;
                    if (cue.targetLightIdHash == 0)
                    {
                        continue;
                    }

                    // The scope hash only narrows the candidates. Each candidate is then checked
                    // with the full layer, group and light predicates below.
                    int h = StageLightEffectMath.ResolveDirectLightScopeHash(in cue);
                    // A cue whose scope hash has no bindings is skipped before its normalized time
                    // is computed.
                    if (!directLightScopeHashToBindingIndex.TryGetFirstValue(h, out int bindingIndex, out var iterator))
                    {
                        continue;
                    }

                    // Computed once per cue and shared by every binding that cue reaches.
                    float normalizedTime = StageLightEffectMath.ResolveNormalizedTime(in ac, elapsedSec);

                    // A do-while is used because TryGetFirstValue has already produced the first
                    // index. Each continue inside jumps to the TryGetNextValue condition, so
                    // iteration still advances.
                    do
                    {
                        // The unsigned cast rejects negative indices and indices past the end in
                        // one comparison. A stale index from the cache is skipped, not read.
                        if ((uint)bindingIndex >= (uint)bindings.Length)
                        {
                            continue;
                        }

                        var binding = bindings[bindingIndex];
                        // The hash is a fast filter; these checks are the real binding decision.
                        if (!StageLightEffectMath.MatchesLayer(in cue, in binding))
                        {
                            continue;
                        }

                        if (!StageLightEffectMath.MatchesGroup(in cue, in binding))
                        {
                            continue;
                        }

                        if (!StageLightEffectMath.MatchesLight(in cue, in binding))
                        {
                            continue;
                        }

                        if (StageLightEffectMath.IsNarrowEffectSuppressed(activeCues, c, in binding))
                        {
                            continue;
                        }

                        // Apply this one matched cue to the binding, seeding from the current
                        // resolved and photometry values.
                        var entity = entities[bindingIndex];
                        // These are copies. Each one is written back through its lookup below only
                        // when it changed.
                        var baseState = baseStateLookup[entity];
                        var photo = photoLookup[entity];
                        var gpuEffect = gpuEffectLookup[entity];
                        var runtime = runtimeLookup[entity];
                        var visibility = effectVisibilityLookup[entity];
                        var dirty = dirtyLookup[entity];
                        var resolved = resolvedLookup[entity];

                        // A zero resolved color means no color was recorded yet, and the base flat
                        // color is used instead. For example, (0,0,0,0) becomes
                        // baseState.colorFlatLinear.
                        var colorLinear = resolved.colorLinear;
                        if (StageLightEffectMath.NearlyEqual(colorLinear, float4.zero))
                        {
                            colorLinear = baseState.colorFlatLinear;
                        }

                        // A scale of 0, as the full pass records for hidden beams, or any negative
                        // value starts from 1. That lets a direct cue make such a beam visible at
                        // a usable intensity.
                        float intensityScale = resolved.intensityScale > 0f ? resolved.intensityScale : 1f;
                        var colorOwner = resolved.colorOwner;
                        var intensityOwner = resolved.intensityOwner;
                        var colorApplyTarget = resolved.colorApplyTarget;
                        var intensityApplyTarget = resolved.intensityApplyTarget;

                        // Colors are seeded from current photometry rather than base, so a color
                        // from the full pass survives when this cue has no color effect.
                        var resolvedFlatColor = photo.colorFlatLinear;
                        var resolvedGradient0 = photo.gradientColor0;
                        var resolvedGradient1 = photo.gradientColor1;
                        var resolvedGradient2 = photo.gradientColor2;
                        var resolvedGradient3 = photo.gradientColor3;
                        // Inside and outside intensities come from base, matching the full pass,
                        // which always rewrites them from base.
                        float resolvedIntensityInside = baseState.intensityInside;
                        float resolvedIntensityOutside = baseState.intensityOutside;
                        var resolvedGpuEffect = gpuEffect;

                        bool preferGpuEffects = preferGpuStageLightEffects != 0;
                        // Unlike the shared per-beam resolver, scales here multiply together.
                        // Shape s, group 0.5 and light 0.8 give s*0.4, which is applied to the
                        // seeded scale below.
                        float colorIntensityScale = 1f;
                        byte intensityApplied = 0;
                        if (cue.targetShape != StageLightBeamShape.Unknown)
                        {
                            colorIntensityScale *= StageLightEffectMath.GetShapeIntensityMultiplier(cue.targetShape);
                        }
                        byte beamAffected = 0;

                        // Passes true for the light match, since MatchesLight has already passed
                        // for this binding.
                        if (StageLightEffectMath.CueAffectsBeam(in cue, in binding, true))
                        {
                            beamAffected = 1;
                        }

                        // The group color branch evaluates without a light-target condition,
                        // because every binding reaching this point has matched the cue's light.
                        if (cue.groupColorEffect != StageLightColorEffect.None)
                        {
                            int phaseIndex = StageLightEffectMath.GetGroupPhaseIndex(in binding);
                            int phaseCount = StageLightEffectMath.GetGroupPhaseCount(in binding);
                            var evaluatedColor = StageLightEffectMath.EvaluateColor(
                                cue.groupColorEffect, normalizedTime, phaseIndex, phaseCount,
                                binding.lightStableKey, cue.groupColorA, cue.groupColorB, cue.groupRandomSeed);
                            var randomGroupColor = StageLightEffectMath.IsRandomColorEffect(cue.groupColorEffect)
                                ? evaluatedColor : cue.groupColorA;
                            colorLinear = preferGpuEffects ? randomGroupColor : evaluatedColor;
                            if (!preferGpuEffects)
                            {
                                resolvedFlatColor = colorLinear;
                                resolvedGradient0 = colorLinear;
                                resolvedGradient1 = colorLinear;
                                resolvedGradient2 = colorLinear;
                                resolvedGradient3 = colorLinear;
                            }
                            else
                            {
                                int groupRandomDomainKey = StageLightEffectMath.GetRandomDomainKey(phaseIndex, phaseCount, binding.lightStableKey);
                                resolvedGpuEffect.colorAAndStartTime.xyz = randomGroupColor.xyz;
                                resolvedGpuEffect.colorAAndStartTime.w = StageLightEffectMath.GetEffectiveStartTimeSec(in cue);
                                resolvedGpuEffect.colorBAndDuration.xyz = cue.groupColorB.xyz;
                                resolvedGpuEffect.colorBAndDuration.w = StageLightEffectMath.GetSignedDurationSec(in cue);
                                resolvedGpuEffect.colorEffectParams = new float4(
                                    (float)cue.groupColorEffect, phaseIndex, phaseCount,
                                    StageLightEffectMath.StableRandom01(groupRandomDomainKey, cue.groupRandomSeed));
                            }
                            colorOwner = StageLightEffectOwner.Group;
                            colorApplyTarget = StageLightApplyTarget.Light;
                        }
                        else if (cue.lightColorEffect != StageLightColorEffect.None)
                        {
                            int phaseIndex = StageLightEffectMath.GetLightPhaseIndex(in binding);
                            int phaseCount = StageLightEffectMath.GetLightPhaseCount(in binding);
                            var evaluatedColor = StageLightEffectMath.EvaluateColor(
                                cue.lightColorEffect, normalizedTime, phaseIndex, phaseCount,
                                binding.beamStableKey, cue.lightColorA, cue.lightColorB, cue.lightRandomSeed);
                            var randomLightColor = StageLightEffectMath.IsRandomColorEffect(cue.lightColorEffect)
                                ? evaluatedColor : cue.lightColorA;
                            colorLinear = preferGpuEffects ? randomLightColor : evaluatedColor;
                            if (!preferGpuEffects)
                            {
                                resolvedFlatColor = colorLinear;
                                resolvedGradient0 = colorLinear;
                                resolvedGradient1 = colorLinear;
                                resolvedGradient2 = colorLinear;
                                resolvedGradient3 = colorLinear;
                            }
                            else
                            {
                                int lightRandomDomainKey = StageLightEffectMath.GetRandomDomainKey(phaseIndex, phaseCount, binding.beamStableKey);
                                resolvedGpuEffect.colorAAndStartTime.xyz = randomLightColor.xyz;
                                resolvedGpuEffect.colorAAndStartTime.w = StageLightEffectMath.GetEffectiveStartTimeSec(in cue);
                                resolvedGpuEffect.colorBAndDuration.xyz = cue.lightColorB.xyz;
                                resolvedGpuEffect.colorBAndDuration.w = StageLightEffectMath.GetSignedDurationSec(in cue);
                                resolvedGpuEffect.colorEffectParams = new float4(
                                    (float)cue.lightColorEffect, phaseIndex, phaseCount,
                                    StageLightEffectMath.StableRandom01(lightRandomDomainKey, cue.lightRandomSeed));
                            }
                            colorOwner = StageLightEffectOwner.Light;
                            colorApplyTarget = StageLightApplyTarget.Beam;
                        }

                        // Group intensity multiplies in with the sanitized min/max range, and the
                        // GPU path packs the same parameters as the full pass.
                        if (cue.groupIntensityEffect != StageLightIntensityEffect.None)
                        {
                            int phaseIndex = StageLightEffectMath.GetGroupPhaseIndex(in binding);
                            int phaseCount = StageLightEffectMath.GetGroupPhaseCount(in binding);
                            float minIntensity = math.max(0f, cue.groupMinIntensity);
                            float maxIntensity = math.max(minIntensity, cue.groupMaxIntensity);
                            colorIntensityScale *= preferGpuEffects
                                ? StageLightEffectMath.GetGpuStableIntensityScale(cue.groupIntensityEffect, minIntensity, maxIntensity)
                                : StageLightEffectMath.EvaluateIntensity(
                                    cue.groupIntensityEffect, normalizedTime, phaseIndex, phaseCount, minIntensity, maxIntensity);
                            if (preferGpuEffects)
                            {
                                resolvedGpuEffect.intensityEffectParams0 = new float4(
                                    (float)cue.groupIntensityEffect, phaseIndex, phaseCount, minIntensity);
                                resolvedGpuEffect.intensityEffectParams1 = new float4(
                                    maxIntensity, StageLightEffectMath.GetEffectiveStartTimeSec(in cue),
                                    StageLightEffectMath.GetSignedDurationSec(in cue), 0f);
                            }
                            intensityApplied = 1;
                            intensityOwner = StageLightEffectOwner.Group;
                            intensityApplyTarget = StageLightApplyTarget.Light;
                        }

                        // If a cue carries both intensity effects, Light ends up as the reported
                        // owner because this block runs second.
                        if (cue.lightIntensityEffect != StageLightIntensityEffect.None)
                        {
                            int phaseIndex = StageLightEffectMath.GetLightPhaseIndex(in binding);
                            int phaseCount = StageLightEffectMath.GetLightPhaseCount(in binding);
                            float start = math.max(0f, cue.lightIntensityStart);
                            float end = math.max(0f, cue.lightIntensityEnd);
                            colorIntensityScale *= preferGpuEffects
                                ? StageLightEffectMath.GetGpuStableIntensityScale(cue.lightIntensityEffect, start, end)
                                : StageLightEffectMath.EvaluateIntensity(
                                    cue.lightIntensityEffect, normalizedTime, phaseIndex, phaseCount, start, end);
                            if (preferGpuEffects)
                            {
                                resolvedGpuEffect.lightIntensityEffectParams0 = new float4(
                                    (float)cue.lightIntensityEffect, phaseIndex, phaseCount, start);
                                resolvedGpuEffect.lightIntensityEffectParams1 = new float4(
                                    end, StageLightEffectMath.GetEffectiveStartTimeSec(in cue),
                                    StageLightEffectMath.GetSignedDurationSec(in cue), 0f);
                            }
                            intensityApplied = 1;
                            intensityOwner = StageLightEffectOwner.Light;
                            intensityApplyTarget = StageLightApplyTarget.Beam;
                        }

                        // The seeded scale changes only when this cue brings an intensity effect
                        // or a known shape. Otherwise the scale from the full pass passes through
                        // unchanged.
                        if (intensityApplied != 0 || cue.targetShape != StageLightBeamShape.Unknown)
                        {
                            intensityScale *= colorIntensityScale;
                        }

                        // The multiplier is recomputed from base times the accumulated scale, not
                        // from current photometry, so repeated cues in one run do not compound it.
                        var runtimeIntensityMultiplier = preferGpuEffects
                            ? baseState.intensityMultiplier
                            : baseState.intensityMultiplier * intensityScale;

                        BeamDirtyFlags runtimeDirtyFlags = BeamDirtyFlags.None;
                        bool visibilityChanged = false;
                        // This path only turns effect visibility on and never hides a beam. Hiding
                        // is left to the full pass.
                        if (beamAffected != 0 && visibility.effectVisible == 0)
                        {
                            visibility.effectVisible = 1;
                            visibilityChanged = true;
                            runtimeDirtyFlags |= BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
                        }

                        bool runtimeChanged = false;
                        if (!runtime.isVisible)
                        {
                            runtime.isVisible = true;
                            runtimeChanged = true;
                            runtimeDirtyFlags |= BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
                        }

                        bool photoChanged = false;
                        if (!StageLightEffectMath.NearlyEqual(photo.colorFlatLinear, resolvedFlatColor) ||
                            !StageLightEffectMath.NearlyEqual(photo.gradientColor0, resolvedGradient0) ||
                            !StageLightEffectMath.NearlyEqual(photo.gradientColor1, resolvedGradient1) ||
                            !StageLightEffectMath.NearlyEqual(photo.gradientColor2, resolvedGradient2) ||
                            !StageLightEffectMath.NearlyEqual(photo.gradientColor3, resolvedGradient3))
                        {
                            photo.colorFlatLinear = resolvedFlatColor;
                            photo.gradientColor0 = resolvedGradient0;
                            photo.gradientColor1 = resolvedGradient1;
                            photo.gradientColor2 = resolvedGradient2;
                            photo.gradientColor3 = resolvedGradient3;
                            photoChanged = true;
                            runtimeDirtyFlags |= BeamDirtyFlags.Color | BeamDirtyFlags.GpuPayload;
                        }

                        if (!StageLightEffectMath.NearlyEqual(photo.intensityInside, resolvedIntensityInside) ||
                            !StageLightEffectMath.NearlyEqual(photo.intensityOutside, resolvedIntensityOutside) ||
                            !StageLightEffectMath.NearlyEqual(photo.intensityMultiplier, runtimeIntensityMultiplier))
                        {
                            photo.intensityInside = resolvedIntensityInside;
                            photo.intensityOutside = resolvedIntensityOutside;
                            photo.intensityMultiplier = runtimeIntensityMultiplier;
                            photoChanged = true;
                            runtimeDirtyFlags |= BeamDirtyFlags.Intensity | BeamDirtyFlags.GpuPayload;
                        }

                        bool gpuChanged = false;
                        if (!StageLightEffectMath.NearlyEqual(in gpuEffect, in resolvedGpuEffect))
                        {
                            gpuEffect = resolvedGpuEffect;
                            gpuChanged = true;
                            runtimeDirtyFlags |= BeamDirtyFlags.GpuPayload;
                        }

                        if (runtimeDirtyFlags != BeamDirtyFlags.None)
                        {
                            dirty.flags |= runtimeDirtyFlags;
                        }

                        // When the cue does not affect the beam, the previous resolved scale is
                        // kept, so a non-affecting cue cannot unhide an intensity of 0.
                        float resolvedFinalIntensityScale = beamAffected != 0 ? intensityScale : resolved.intensityScale;
                        bool resolvedChanged = false;
                        if (!StageLightEffectMath.NearlyEqual(resolved.colorLinear, colorLinear) ||
                            !StageLightEffectMath.NearlyEqual(resolved.intensityScale, resolvedFinalIntensityScale) ||
                            resolved.colorOwner != colorOwner ||
                            resolved.intensityOwner != intensityOwner ||
                            resolved.colorApplyTarget != colorApplyTarget ||
                            resolved.intensityApplyTarget != intensityApplyTarget)
                        {
                            resolved.colorLinear = colorLinear;
                            resolved.intensityScale = resolvedFinalIntensityScale;
                            resolved.colorOwner = colorOwner;
                            resolved.intensityOwner = intensityOwner;
                            resolved.colorApplyTarget = colorApplyTarget;
                            resolved.intensityApplyTarget = intensityApplyTarget;
                            resolvedChanged = true;
                        }

                        // Writing through the lookup is what stores the change; the locals above
                        // are copies. Only changed components are written.
                        if (resolvedChanged)
                        {
                            resolvedLookup[entity] = resolved;
                        }

                        if (photoChanged)
                        {
                            photoLookup[entity] = photo;
                        }

                        if (gpuChanged)
                        {
                            gpuEffectLookup[entity] = gpuEffect;
                        }

                        if (runtimeChanged)
                        {
                            runtimeLookup[entity] = runtime;
                        }

                        if (visibilityChanged)
                        {
                            effectVisibilityLookup[entity] = visibility;
                        }

                        if (runtimeDirtyFlags != BeamDirtyFlags.None)
                        {
                            dirtyLookup[entity] = dirty;
                        }
                    }
                    while (directLightScopeHashToBindingIndex.TryGetNextValue(out bindingIndex, ref iterator));
                }
            }
        }

        /// <summary>
        /// Re-resolves only the catalog beams inside the scope ranges, using
        /// ResolveColorIntensityForBeam on copies read through lookups. It writes back only the
        /// components that differ, and each beam is processed once through visited.
        /// </summary>
        [BurstCompile]
        private struct StageLightScopeResolveColorIntensityJob : IJob
        {
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            [ReadOnly] public NativeArray<StageLightBeamElement> catalogBeams;
            /// <summary>
            /// Each range is (start, length) into catalogBeams, as the scoped update builds them.
            /// </summary>
            [ReadOnly] public NativeArray<int2> scopeRanges;
            [ReadOnly] public ComponentLookup<StageLightBeamBinding> bindingLookup;
            [ReadOnly] public ComponentLookup<StageLightBaseBeamState> baseStateLookup;
            /// <summary>
            /// NativeDisableContainerSafetyRestriction turns off the container safety checks on
            /// these lookups. Ordering against other jobs relies on the dependency chain set up in
            /// ScheduleScopedColorIntensityUpdate.
            /// </summary>
            [NativeDisableContainerSafetyRestriction] public ComponentLookup<BeamPhotometry> photoLookup;
            [NativeDisableContainerSafetyRestriction] public ComponentLookup<BeamStageLightGpuEffectData> gpuEffectLookup;
            [NativeDisableContainerSafetyRestriction] public ComponentLookup<BeamRuntimeState> runtimeLookup;
            [NativeDisableContainerSafetyRestriction] public ComponentLookup<BeamEffectVisibilityState> effectVisibilityLookup;
            [NativeDisableContainerSafetyRestriction] public ComponentLookup<BeamDirtyState> dirtyLookup;
            [NativeDisableContainerSafetyRestriction] public ComponentLookup<StageLightResolvedBeamState> resolvedLookup;
            /// <summary>
            /// Indexed like catalogBeams. It arrives zeroed and is disposed after this job.
            /// </summary>
            public NativeArray<byte> visited;
            public double elapsedSec;
            public byte hasEnabledPlayback;
            public byte preferGpuStageLightEffects;

            public void Execute()
            {
                for (int range = 0; range < scopeRanges.Length; ++range)
                {
                    // Start is clamped to 0 and end to the catalog length. With 300 beams, range
                    // (250, 100) covers beams 250 to 299.
                    int start = math.max(0, scopeRanges[range].x);
                    int end = math.min(catalogBeams.Length, start + scopeRanges[range].y);
                    for (int i = start; i < end; ++i)
                    {
                        // A beam already reached through an earlier overlapping range is not
                        // resolved a second time.
                        if (visited[i] != 0)
                        {
                            continue;
                        }

                        // The beam is marked before the component check, so a beam lacking
                        // components is not tested again in a later range.
                        visited[i] = 1;
                        var beamEntity = catalogBeams[i].beamEntity;
                        // Catalog entries whose entity lacks any required component, or no longer
                        // exists, are skipped. HasComponent returns false for entities that do not
                        // exist.
                        if (!bindingLookup.HasComponent(beamEntity) ||
                            !baseStateLookup.HasComponent(beamEntity) ||
                            !photoLookup.HasComponent(beamEntity) ||
                            !gpuEffectLookup.HasComponent(beamEntity) ||
                            !runtimeLookup.HasComponent(beamEntity) ||
                            !effectVisibilityLookup.HasComponent(beamEntity) ||
                            !dirtyLookup.HasComponent(beamEntity) ||
                            !resolvedLookup.HasComponent(beamEntity))
                        {
                            continue;
                        }

                        var binding = bindingLookup[beamEntity];
                        var baseState = baseStateLookup[beamEntity];
                        var photo = photoLookup[beamEntity];
                        var gpuEffect = gpuEffectLookup[beamEntity];
                        var runtime = runtimeLookup[beamEntity];
                        var visibility = effectVisibilityLookup[beamEntity];
                        var dirty = dirtyLookup[beamEntity];
                        var resolved = resolvedLookup[beamEntity];

                        // Snapshots are taken before resolving, so only components that actually
                        // changed are written back.
                        var originalPhoto = photo;
                        var originalGpuEffect = gpuEffect;
                        bool originalIsVisible = runtime.isVisible;
                        byte originalEffectVisible = visibility.effectVisible;
                        var originalDirty = dirty;
                        var originalResolved = resolved;

                        ResolveColorIntensityForBeam(
                            activeCues,
                            elapsedSec,
                            hasEnabledPlayback,
                            preferGpuStageLightEffects,
                            in binding,
                            in baseState,
                            ref photo,
                            ref gpuEffect,
                            ref runtime,
                            ref visibility,
                            ref dirty,
                            ref resolved);

                        // Each component is compared against its snapshot. Runtime and effect
                        // visibility compare only the single field the resolver can change in
                        // them.
                        if (!StageLightEffectMath.NearlyEqual(originalPhoto, photo))
                        {
                            photoLookup[beamEntity] = photo;
                        }

                        if (!StageLightEffectMath.NearlyEqual(originalGpuEffect, gpuEffect))
                        {
                            gpuEffectLookup[beamEntity] = gpuEffect;
                        }

                        if (runtime.isVisible != originalIsVisible)
                        {
                            runtimeLookup[beamEntity] = runtime;
                        }

                        if (visibility.effectVisible != originalEffectVisible)
                        {
                            effectVisibilityLookup[beamEntity] = visibility;
                        }

                        // Dirty state is written back only when the resolver ORed in a new flag.
                        if (originalDirty.flags != dirty.flags)
                        {
                            dirtyLookup[beamEntity] = dirty;
                        }

                        // Uses the same field-by-field test the resolver applies, so the resolved
                        // record is written only when some field changed.
                        if (!StageLightEffectMath.NearlyEqual(originalResolved.colorLinear, resolved.colorLinear) ||
                            !StageLightEffectMath.NearlyEqual(originalResolved.intensityScale, resolved.intensityScale) ||
                            originalResolved.colorOwner != resolved.colorOwner ||
                            originalResolved.intensityOwner != resolved.intensityOwner ||
                            originalResolved.colorApplyTarget != resolved.colorApplyTarget ||
                            originalResolved.intensityApplyTarget != resolved.intensityApplyTarget)
                        {
                            resolvedLookup[beamEntity] = resolved;
                        }
                    }
                }
            }
        }
    }
}
