/*
 * Each simulation frame, turns the cue source entities (playback state plus a cue buffer) into a
 * catalog singleton, then into an active-cue singleton that lists the cues live at the current
 * world time with their normalized times and trait flags. RefreshCueCatalog runs first and
 * compares cheap revision hashes so unchanged sources reuse the stored catalog. A single source is
 * referenced directly, while several sources are filtered by kind priority and copied into the
 * catalog buffer. OnUpdate folds the catalog state and its clock hash into one key and skips the
 * scan while that key holds and the earliest pending cue start or end lies ahead. Otherwise a
 * Burst job evaluates every cue in parallel, the main thread collects the active ones, and cue and
 * dirty-binding counts go to the beam instrumentation.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Transforms;
using Unity.Profiling;
using UnityEngine.Scripting;
using Unity.Jobs;

namespace StagelightEntitySystemRefactor
{
    // ============================================================
    // Cue Activation System
    // ------------------------------------------------------------
    // 기존 StageLightSampleBakeSystem.UpdateActiveCueSet()의 책임을 분리한다.
    // ============================================================
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(StageLightCatalogBuildSystem))]
    public partial struct StageLightCueActivationSystem : ISystem
    {
        /// <summary>
        /// Markers wrap each phase of OnUpdate and RefreshCueCatalog, so the profiler splits frame
        /// cost into catalog refresh, revision checks, source hashing, job scheduling, completion,
        /// collection and trait computation.
        /// </summary>
        private static readonly ProfilerMarker s_TotalMarker = new ProfilerMarker("CueActivation.Total");
        private static readonly ProfilerMarker s_RefreshCatalogMarker = new ProfilerMarker("CueActivation.RefreshCatalog");
        private static readonly ProfilerMarker s_SourceRevisionCheckMarker = new ProfilerMarker("CueActivation.SourceRevisionCheck");
        private static readonly ProfilerMarker s_BuildSourceHashMarker = new ProfilerMarker("CueActivation.BuildSourceHash");
        private static readonly ProfilerMarker s_BuildActiveCueListJobMarker = new ProfilerMarker("CueActivation.BuildActiveCueListJob");
        private static readonly ProfilerMarker s_CompleteMarker = new ProfilerMarker("CueActivation.Complete");
        private static readonly ProfilerMarker s_PostCollectMarker = new ProfilerMarker("CueActivation.PostCollect");
        private static readonly ProfilerMarker s_ComputeTraitsMarker = new ProfilerMarker("CueActivation.ComputeActiveCueTraits");

        /// <summary>
        /// Matches cue source entities, each with a playback component and a cue buffer; an empty
        /// query selects the empty-catalog fast path.
        /// </summary>
        private EntityQuery m_CueQuery;
        /// <summary>
        /// Used only to find an existing active-set singleton when the cached entity is missing.
        /// </summary>
        private EntityQuery m_ActiveCueQuery;
        private EntityQuery m_CatalogQuery;
        /// <summary>
        /// Counted only on frames where the active set really changes, to report how many bindings
        /// are dirty.
        /// </summary>
        private EntityQuery m_BeamBindingQuery;

        /// <summary>
        /// Cached singleton entities, checked with Exists each frame and replaced through the
        /// Ensure methods when gone.
        /// </summary>
        private Entity m_ActiveCueEntity;
        private Entity m_CueCatalogEntity;
        /// <summary>
        /// Revision hashes from the previous catalog refresh; int.MinValue means unknown and forces
        /// a rebuild on the next refresh.
        /// </summary>
        private int m_LastContentRevisionHash;
        private int m_LastClockRevisionHash;
        /// <summary>
        /// Clock revision hash the stored catalog state was built from; it is folded into the
        /// active-set key, so a rebuild triggered by the clock invalidates the active scan even
        /// when the catalog state fields are unchanged.
        /// </summary>
        private int m_CatalogAppliedClockHash;
        private double m_NextIntegrityAuditTime;

        // ------------------------------------------------------------
        // Active set index/time gate
        // ------------------------------------------------------------
        // 최종 canonical catalog hash를 이전 frame 값과 비교하고,
        // 다음 cue transition 시각 이전이면 active cue 후보를 다시 스캔하지 않는다.
        // ------------------------------------------------------------
        private int m_LastActiveCatalogHash;
        /// <summary>
        /// World time of the earliest pending cue start or non-loop end found by the last scan;
        /// +infinity when nothing is pending, -1 as the sentinel that forces a scan.
        /// </summary>
        private double m_NextCueTransitionTime;
        /// <summary>
        /// Set only when exactly one enabled source holds cues in its own buffer; OnUpdate then
        /// reads that buffer instead of the catalog buffer.
        /// </summary>
        private Entity m_CatalogDirectSourceEntity;
        /// <summary>
        /// Playback start of the single direct source, subtracted from elapsed time in the job and
        /// added to the start time of each collected cue.
        /// </summary>
        private double m_CatalogDirectPlaybackStartTimeSec;
        /// <summary>
        /// Prepared timeline cue array for a single source whose own buffer is empty; it takes
        /// precedence over the direct source entity. The system only stores it and resets it to
        /// default, without calling Dispose.
        /// </summary>
        private NativeArray<StageLightCueElement> m_CatalogRuntimeCues;

        /// <summary>
        /// Builds the queries and sets every cache field to its sentinel, so the first OnUpdate
        /// rebuilds both the catalog and the active set.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            m_CueQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightCuePlayback>(),
                ComponentType.ReadOnly<StageLightCueElement>());

            m_ActiveCueQuery = state.GetEntityQuery(
                ComponentType.ReadWrite<StageLightActiveCueSet>(),
                ComponentType.ReadWrite<StageLightActiveCueElement>());

            m_CatalogQuery = state.GetEntityQuery(
                ComponentType.ReadWrite<StageLightCueCatalogState>(),
                ComponentType.ReadWrite<StageLightCueCatalogElement>());

            m_BeamBindingQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightBeamBinding>());

            m_ActiveCueEntity = Entity.Null;
            m_CueCatalogEntity = Entity.Null;
            m_LastContentRevisionHash = int.MinValue;
            m_LastClockRevisionHash = int.MinValue;
            m_CatalogAppliedClockHash = int.MinValue;
            m_NextIntegrityAuditTime = 0.0;
            m_LastActiveCatalogHash = int.MinValue;
            m_NextCueTransitionTime = -1.0;
            m_CatalogDirectSourceEntity = Entity.Null;
            m_CatalogDirectPlaybackStartTimeSec = 0.0;
            m_CatalogRuntimeCues = default;
        }

        /// <summary>
        /// The catalog must refresh before the active key is built, because RefreshCueCatalog
        /// updates m_CatalogAppliedClockHash, which the key includes.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            using var total = s_TotalMarker.Auto();

            var activeCueEntity = EnsureActiveCueEntity(ref state);
            var catalogEntity = EnsureCatalogEntity(ref state);

            var world = state.WorldUnmanaged;
            double elapsed = world.Time.ElapsedTime;

            StageLightCueCatalogState catalogState;
            using (s_RefreshCatalogMarker.Auto())
                catalogState = RefreshCueCatalog(ref state, catalogEntity, elapsed);

            // The copy keeps last frame's values: the early-out reuses its hash and traits, and
            // the end of a full scan compares against it for dirty reporting.
            var activeSet = state.EntityManager.GetComponentData<StageLightActiveCueSet>(activeCueEntity);
            var previousActiveSet = activeSet;

            // Time and the two playback flags are refreshed on every frame, including the
            // early-out, so readers always see current values.
            activeSet.elapsedTimeSec = elapsed;
            activeSet.hasEnabledPlayback = catalogState.hasEnabledPlayback;
            activeSet.shouldResetWhenDisabled = catalogState.shouldResetWhenDisabled;
            // The key covers source hash, source count, cue count, both playback flags and the
            // applied clock hash; any catalog rebuild that changes one of them forces a rescan
            // even before the next transition.
            int activeCatalogHash = HashCombine(ComputeActiveCatalogHash(catalogState), m_CatalogAppliedClockHash);

            // O(1) early-out: canonical input과 최소 다음 transition이 모두 변하지 않으면
            // active cue 후보 탐색과 traits 재계산을 완전히 생략한다.
            if (CanReuseActiveCueSet(activeCatalogHash, activeSet.elapsedTimeSec))
            {
                // The buffer is untouched on this path, so its length is the count, and the stable
                // hash and trait flags from last frame still describe the same list.
                activeSet.activeCueCount = state.EntityManager
                    .GetBuffer<StageLightActiveCueElement>(activeCueEntity, isReadOnly: true).Length;
                activeSet.activeCueStableHash = previousActiveSet.activeCueStableHash;
                activeSet.hasCircleRotateMotion = previousActiveSet.hasCircleRotateMotion;
                activeSet.hasDirectLightHashCue = previousActiveSet.hasDirectLightHashCue;
                activeSet.hasFullBeamResolveCue = previousActiveSet.hasFullBeamResolveCue;
                activeSet.hasCpuTransformTimeEffect = previousActiveSet.hasCpuTransformTimeEffect;
                activeSet.hasCpuColorIntensityTimeEffect = previousActiveSet.hasCpuColorIntensityTimeEffect;
                activeSet.hasFullBeamTransformTimeEffect = previousActiveSet.hasFullBeamTransformTimeEffect;
                activeSet.hasFullBeamColorIntensityTimeEffect = previousActiveSet.hasFullBeamColorIntensityTimeEffect;
                state.EntityManager.SetComponentData(activeCueEntity, activeSet);
                VolumetricLightBeamEntity.BeamPerfInstrumentationRuntime.ReportStageCueRequests(activeSet.activeCueCount);
                // Nothing in the active set changed, so zero dirty producers are reported.
                VolumetricLightBeamEntity.BeamPerfInstrumentationRuntime.ReportStageDirtyProducers(0, 0, 0, 0);
                return;
            }

            // The list is rebuilt from scratch on every full scan.
            var activeCues = state.EntityManager.GetBuffer<StageLightActiveCueElement>(activeCueEntity, isReadOnly: false);
            activeCues.Clear();
            // Starts at +infinity; if no cue has a pending start or end, including when cueCount
            // is 0, it stays there and the set is reused until the key changes.
            double nextTransition = double.PositiveInfinity;

            int cueCount = catalogState.cueCount;
            if (cueCount > 0)
            {
                // activeFlags is zero-filled because the job writes only 1 for active cues;
                // normalizedTimes is read only where the flag is set, and the job writes
                // nextTransitions for every index before any early return.
                using var activeFlags = new NativeArray<byte>(cueCount, Allocator.TempJob, NativeArrayOptions.ClearMemory);
                using var normalizedTimes = new NativeArray<float>(cueCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                using var nextTransitions = new NativeArray<double>(cueCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

                // 단일 source는 prepared timeline cue 배열 또는 source entity 버퍼를 직접 읽는다.
                NativeArray<StageLightCueElement> runtimeCues = default;
                bool hasRuntimeCues = false;
                // Precedence is prepared timeline array, then the direct source buffer, then the
                // catalog buffer; the Exists and HasBuffer checks send a missing entity or buffer
                // to the catalog path.
                if (m_CatalogRuntimeCues.IsCreated)
                {
                    runtimeCues = m_CatalogRuntimeCues;
                    hasRuntimeCues = true;
                }
                else if (m_CatalogDirectSourceEntity!=Entity.Null&&
                         state.EntityManager.Exists(m_CatalogDirectSourceEntity)&&
                         state.EntityManager.HasBuffer<StageLightCueElement>(m_CatalogDirectSourceEntity))
                {
                    var sourceBuffer = state.EntityManager.GetBuffer<StageLightCueElement>(m_CatalogDirectSourceEntity, true);
                    runtimeCues = sourceBuffer.AsNativeArray();
                    hasRuntimeCues = true;
                }

                if (hasRuntimeCues)
                {
                    // cueCount comes from the catalog state, which RefreshCueCatalog set to the
                    // length of the array chosen here.
                    var job = new BuildActiveCueListFromSourceJob
                    {
                        elapsedSec = activeSet.elapsedTimeSec,
                        playbackStartTimeSec = m_CatalogDirectPlaybackStartTimeSec,
                        sourceCues = runtimeCues,
                        activeFlags = activeFlags,
                        normalizedTimes = normalizedTimes,
                        nextTransitions = nextTransitions
                    };

                    using (s_BuildActiveCueListJobMarker.Auto())
                        state.Dependency = job.ScheduleParallel(cueCount, 32, state.Dependency);
                    using (s_CompleteMarker.Auto())
                        state.Dependency.Complete();

                    using (s_PostCollectMarker.Auto())
                    {
                        activeCues.EnsureCapacity(cueCount);
                        for (int i = 0; i < activeFlags.Length; i++)
                        {
                            // The minimum runs over every cue, active or not, since an inactive
                            // cue may still have a pending start. Example: transitions 12.0,
                            // +infinity and 15.5 give 12.0.
                            nextTransition = math.min(nextTransition, nextTransitions[i]);
                            if (activeFlags[i] == 0) continue;
                            var cue = runtimeCues[i];
                            // Shifts the start time into world time so downstream code sees one
                            // time base; the offset is cast to float. Example: playback start 100
                            // and cue start 5 give 105. A playback start of exactly 0.0 means no
                            // shift.
                            if (m_CatalogDirectPlaybackStartTimeSec != 0.0)
                                cue.startTimeSec = runtimeCues[i].startTimeSec + (float)m_CatalogDirectPlaybackStartTimeSec;
                            activeCues.Add(new StageLightActiveCueElement
                            {
                                cue = cue,
                                normalizedTime = normalizedTimes[i]
                            });
                        }
                    }
                }
                else
                {
                    // The catalog buffer holds only enabled cues from the highest-priority source
                    // group, each tagged with its own source's playback start.
                    var catalogBuffer = state.EntityManager.GetBuffer<StageLightCueCatalogElement>(catalogEntity, isReadOnly: true);
                    var job = new BuildActiveCueListJob
                    {
                        elapsedSec = activeSet.elapsedTimeSec,
                        catalog = catalogBuffer.AsNativeArray(),
                        activeFlags = activeFlags,
                        normalizedTimes = normalizedTimes,
                        nextTransitions = nextTransitions
                    };

                    using (s_BuildActiveCueListJobMarker.Auto())
                        state.Dependency = job.ScheduleParallel(cueCount, 32, state.Dependency);
                    using (s_CompleteMarker.Auto())
                        state.Dependency.Complete();

                    using (s_PostCollectMarker.Auto())
                    {
                        activeCues.EnsureCapacity(cueCount);
                        for (int i = 0; i < activeFlags.Length; i++)
                        {
                            nextTransition = math.min(nextTransition, nextTransitions[i]);
                            if (activeFlags[i] == 0) continue;
                            var source = catalogBuffer[i];
                            var cue = source.cue;
                            // The shift is per element here because cues from different sources
                            // can carry different playback starts.
                            if (source.playbackStartTimeSec != 0.0)
                                cue.startTimeSec = source.cue.startTimeSec + (float)source.playbackStartTimeSec;
                            activeCues.Add(new StageLightActiveCueElement
                            {
                                cue = cue,
                                normalizedTime = normalizedTimes[i]
                            });
                        }
                    }
                }
            }

            activeSet.activeCueCount = activeCues.Length;

            using (s_ComputeTraitsMarker.Auto())
            {
                // Folding in the active key makes the stable hash change whenever catalog inputs
                // change, even if the collected list hashes the same.
                activeSet.activeCueStableHash = HashCombine(
                    StageLightEffectMath.ComputeActiveCueStableHash(activeCues.AsNativeArray()),
                    activeCatalogHash);
                // StageLightEffectMath derives the trait flags from the whole active list; they
                // are stored for reuse by the early-out path.
                var traits = StageLightEffectMath.ComputeActiveCueTraits(activeCues.AsNativeArray());
                activeSet.hasCircleRotateMotion = traits.hasCircleRotateMotion;
                activeSet.hasDirectLightHashCue = traits.hasDirectLightHashCue;
                activeSet.hasFullBeamResolveCue = traits.hasFullBeamResolveCue;
                activeSet.hasCpuTransformTimeEffect = traits.hasCpuTransformTimeEffect;
                activeSet.hasCpuColorIntensityTimeEffect = traits.hasCpuColorIntensityTimeEffect;
                activeSet.hasFullBeamTransformTimeEffect = traits.hasFullBeamTransformTimeEffect;
                activeSet.hasFullBeamColorIntensityTimeEffect = traits.hasFullBeamColorIntensityTimeEffect;
            }

            state.EntityManager.SetComponentData(activeCueEntity, activeSet);

            // active cue 수/identity 또는 재생 상태가 실제로 바뀔 때만
            // 전역 light binding 수를 dirty로 보고한다.
            int affectedBindingCanaryCount =
                activeSet.activeCueCount != previousActiveSet.activeCueCount ||
                activeSet.activeCueStableHash != previousActiveSet.activeCueStableHash ||
                activeSet.hasEnabledPlayback != previousActiveSet.hasEnabledPlayback ||
                activeSet.shouldResetWhenDisabled != previousActiveSet.shouldResetWhenDisabled
                    ? m_BeamBindingQuery.CalculateEntityCount()
                    : 0;
            VolumetricLightBeamEntity.BeamPerfInstrumentationRuntime.ReportStageCueRequests(activeSet.activeCueCount);
            VolumetricLightBeamEntity.BeamPerfInstrumentationRuntime.ReportStageDirtyProducers(
                0, 0, 0, affectedBindingCanaryCount);
            // The key and transition are cached only after a full scan, so CanReuseActiveCueSet
            // compares next frame against the inputs of this scan.
            m_LastActiveCatalogHash = activeCatalogHash;
            m_NextCueTransitionTime = nextTransition;
        }

        /// <summary>
        /// Catalog가 변하지 않았고 다음 enabled transition 이전이면 active cue 후보를 다시 스캔하지 않는다.
        /// 재생 중 clock 틱은 충돌 방지를 위해 다음 transition 0.0005s 전부터 실제 스캔한다.
        /// </summary>
        private bool CanReuseActiveCueSet(int activeCatalogHash, double elapsedTimeSec)
        {
            if (activeCatalogHash != m_LastActiveCatalogHash) return false;
            // The -1 sentinel set on creation or invalidation fails here, so the first frame after
            // either always scans; a stored transition at exactly 0 also disables reuse.
            if (m_NextCueTransitionTime <= 0.0) return false;
            // Example: with next transition 12.0, reuse holds while elapsed is below 11.9995; at
            // 11.9996 a full scan runs. A value of +infinity keeps reuse until the key changes.
            return elapsedTimeSec < m_NextCueTransitionTime - 0.0005;
        }

        /// <summary>
        /// Returns the cached entity if it still exists, else the first existing match of the
        /// query, else a newly created named entity with an empty buffer; whenever the entity
        /// changes, the active cache is invalidated so its contents are rescanned.
        /// </summary>
        private Entity EnsureActiveCueEntity(ref SystemState state)
        {
            if (m_ActiveCueEntity != Entity.Null && state.EntityManager.Exists(m_ActiveCueEntity))
                return m_ActiveCueEntity;

            if (!m_ActiveCueQuery.IsEmptyIgnoreFilter)
            {
                using var entities = m_ActiveCueQuery.ToEntityArray(Allocator.Temp);
                // Only the first match is taken; any further matches are left untouched.
                m_ActiveCueEntity = entities[0];
                InvalidateActiveCueCache();
                return m_ActiveCueEntity;
            }

            m_ActiveCueEntity = state.EntityManager.CreateEntity(typeof(StageLightActiveCueSet));
            state.EntityManager.AddBuffer<StageLightActiveCueElement>(m_ActiveCueEntity);
            state.EntityManager.SetName(m_ActiveCueEntity, "StageLightActiveCueSet");
            InvalidateActiveCueCache();
            return m_ActiveCueEntity;
        }

        /// <summary>
        /// Same lookup order as EnsureActiveCueEntity, for the catalog singleton; a changed entity
        /// invalidates the whole catalog cache.
        /// </summary>
        private Entity EnsureCatalogEntity(ref SystemState state)
        {
            if (m_CueCatalogEntity != Entity.Null && state.EntityManager.Exists(m_CueCatalogEntity))
                return m_CueCatalogEntity;

            if (!m_CatalogQuery.IsEmptyIgnoreFilter)
            {
                using var entities = m_CatalogQuery.ToEntityArray(Allocator.Temp);
                m_CueCatalogEntity = entities[0];
                InvalidateCatalogCache();
                return m_CueCatalogEntity;
            }

            m_CueCatalogEntity = state.EntityManager.CreateEntity(typeof(StageLightCueCatalogState));
            state.EntityManager.AddBuffer<StageLightCueCatalogElement>(m_CueCatalogEntity);
            state.EntityManager.SetName(m_CueCatalogEntity, "StageLightCueCatalog");
            InvalidateCatalogCache();
            return m_CueCatalogEntity;
        }

        /// <summary>
        /// The int.MinValue key and -1 transition both fail CanReuseActiveCueSet, forcing a scan on
        /// the next update.
        /// </summary>
        private void InvalidateActiveCueCache()
        {
            m_LastActiveCatalogHash = int.MinValue;
            m_NextCueTransitionTime = -1.0;
        }

        /// <summary>
        /// Also clears the single-source references and then the active cache, since the active key
        /// depends on the catalog's applied clock hash.
        /// </summary>
        private void InvalidateCatalogCache()
        {
            m_LastContentRevisionHash = int.MinValue;
            m_LastClockRevisionHash = int.MinValue;
            m_CatalogAppliedClockHash = int.MinValue;
            m_NextIntegrityAuditTime = 0.0;
            m_CatalogDirectSourceEntity = Entity.Null;
            m_CatalogDirectPlaybackStartTimeSec = 0.0;
            m_CatalogRuntimeCues = default;
            InvalidateActiveCueCache();
        }

        /// <summary>
        /// Returns the catalog state OnUpdate uses, and may rewrite the catalog component and
        /// buffer plus the single-source fields. Stages: empty fast path, revision-hash reuse,
        /// source-hash reuse, then a rebuild through the single-source or multi-source path.
        /// </summary>
        private StageLightCueCatalogState RefreshCueCatalog(ref SystemState state, Entity catalogEntity, double worldElapsed)
        {
            var catalogBuffer = state.EntityManager.GetBuffer<StageLightCueCatalogElement>(catalogEntity, isReadOnly: false);

            // ------------------------------------------------------------
            // Empty-cue fast path
            // ------------------------------------------------------------
            // cue source entity가 하나도 없으면 hash를 계산하지 않고
            // catalog를 비운 뒤 sentinel 상태로 되돌린다.
            // ------------------------------------------------------------
            if (m_CueQuery.IsEmptyIgnoreFilter)
            {
                if (catalogBuffer.Length > 0)
                    catalogBuffer.Clear();

                // A default state has every field zero: no cues, no enabled playback, no reset
                // request. The active cache is not invalidated directly; its key changes because
                // m_CatalogAppliedClockHash becomes int.MinValue.
                var emptyState = new StageLightCueCatalogState();
                state.EntityManager.SetComponentData(catalogEntity, emptyState);
                m_LastContentRevisionHash = int.MinValue;
                m_LastClockRevisionHash = int.MinValue;
                m_CatalogAppliedClockHash = int.MinValue;
                m_NextIntegrityAuditTime = 0.0;
                m_CatalogDirectSourceEntity = Entity.Null;
                m_CatalogDirectPlaybackStartTimeSec = 0.0;
                m_CatalogRuntimeCues = default;
                return emptyState;
            }

            // The order of this array feeds every hash below and the catalog copy order, so a
            // reorder alone counts as a change.
            using var cueEntities = m_CueQuery.ToEntityArray(Allocator.Temp);

            int contentRevisionHash;
            int clockRevisionHash;
            using (s_SourceRevisionCheckMarker.Auto())
            {
                // Content covers identity, enablement and cue counts; clock covers playback
                // version and start time. Splitting them lets a clock-only change reuse the stored
                // source hash.
                contentRevisionHash = BuildContentRevisionHash(ref state, cueEntities);
                clockRevisionHash = BuildClockRevisionHash(ref state, cueEntities);
            }

            // content와 clock revision이 모두 같을 때만 이전 catalog를 재사용한다.
            if (contentRevisionHash == m_LastContentRevisionHash && clockRevisionHash == m_LastClockRevisionHash)
                return state.EntityManager.GetComponentData<StageLightCueCatalogState>(catalogEntity);

            var oldCatalogState = state.EntityManager.GetComponentData<StageLightCueCatalogState>(catalogEntity);

            int sourceHash;
            if (contentRevisionHash == m_LastContentRevisionHash)
            {
                // content가 같고 clock만 바뀌었으면 이전 source hash를 재사용한다.
                sourceHash = oldCatalogState.sourceHash;
            }
            else
            {
                using (s_BuildSourceHashMarker.Auto())
                    sourceHash = BuildSourceHash(ref state, cueEntities);
            }

            int sourceEntityCount = cueEntities.Length;

            // Recorded before the possible early return below, so the next frame compares against
            // these values either way.
            m_LastContentRevisionHash = contentRevisionHash;
            m_LastClockRevisionHash = clockRevisionHash;

            // Revisions moved but the resulting source hash, source count and applied clock all
            // match the stored catalog, for example when only an entity Version changed; the
            // catalog and single-source fields stay as they are.
            if (oldCatalogState.sourceHash == sourceHash &&
                oldCatalogState.sourceEntityCount == sourceEntityCount &&
                m_CatalogAppliedClockHash == clockRevisionHash)
            {
                return oldCatalogState;
            }

            // Flags and cueCount start at zero; the branches below set them.
            var newCatalogState = new StageLightCueCatalogState
            {
                sourceHash = sourceHash,
                sourceEntityCount = sourceEntityCount
            };

            if (sourceEntityCount == 1)
            {
                // ------------------------------------------------------------
                // Direct single-source provider window
                // ------------------------------------------------------------
                // 단일 source는 cue를 catalog buffer로 복사하지 않는다. source buffer 또는
                // prepared timeline cue 배열과 playback 시작 시각만 기록해 두고 직접 참조한다.
                // ------------------------------------------------------------
                var sourceEntity = cueEntities[0];
                var sourcePlayback = state.EntityManager.GetComponentData<StageLightCuePlayback>(sourceEntity);
                var sourceCues = state.EntityManager.GetBuffer<StageLightCueElement>(sourceEntity, isReadOnly: false);
                NativeArray<StageLightCueElement> directRuntimeCues = default;
                // Prepared timeline cues are used only when the source's own buffer is empty, it
                // has a StageLightCueSource, and the registry returns an array for its source
                // hash.
                bool hasDirectRuntimeCues =
                    sourceCues.Length==0 &&
                    state.EntityManager.HasComponent<StageLightCueSource>(sourceEntity) &&
                    Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline
                        .StageLightPreparedTimelineRegistry.TryGetCueArray(
                            state.EntityManager.GetComponentData<StageLightCueSource>(sourceEntity).sourceHash,
                            out directRuntimeCues);

                // Reads as disabled, or no cues in either place, since && binds tighter than ||.
                // The reset flag is passed on and all references cleared, so OnUpdate takes no
                // direct path and sees cueCount 0.
                if (sourcePlayback.enabled == 0 ||
                    sourceCues.Length == 0 && !hasDirectRuntimeCues)
                {
                    if (sourcePlayback.resetWhenDisabled != 0)
                        newCatalogState.shouldResetWhenDisabled = 1;
                    catalogBuffer.ResizeUninitialized(0);
                    m_CatalogDirectSourceEntity = Entity.Null;
                    m_CatalogDirectPlaybackStartTimeSec = 0.0;
                    m_CatalogRuntimeCues = default;
                }
                else
                {
                    newCatalogState.hasEnabledPlayback = 1;
                    catalogBuffer.ResizeUninitialized(0);
                    // This count sets the job length in OnUpdate, so it must equal the length of
                    // the array the job will read.
                    newCatalogState.cueCount = hasDirectRuntimeCues ? directRuntimeCues.Length : sourceCues.Length;
                    // With a prepared array the entity reference is cleared, so OnUpdate cannot
                    // fall back to the source buffer.
                    var directSourceEntity = hasDirectRuntimeCues ? Entity.Null : sourceEntity;
                    m_CatalogDirectSourceEntity = directSourceEntity;
                    m_CatalogDirectPlaybackStartTimeSec = sourcePlayback.playbackStartTimeSec;
                    m_CatalogRuntimeCues = hasDirectRuntimeCues ? directRuntimeCues : default;
                }

                // Only reached with 0 in the disabled branch or for an empty array; the catalog
                // buffer was just emptied, so the count stays 0.
                if (newCatalogState.cueCount == 0)
                    newCatalogState.cueCount = catalogBuffer.Length;

                state.EntityManager.SetComponentData(catalogEntity, newCatalogState);
                // Records which clock revision the stored state reflects; OnUpdate folds this into
                // the active key.
                m_CatalogAppliedClockHash = clockRevisionHash;
                return newCatalogState;
            }

            // Several sources always go through the catalog buffer, so the single-source
            // references are cleared and the buffer is rebuilt from empty.
            m_CatalogDirectSourceEntity = Entity.Null;
            m_CatalogDirectPlaybackStartTimeSec = 0.0;
            m_CatalogRuntimeCues = default;
            catalogBuffer.ResizeUninitialized(0);

            // ------------------------------------------------------------
            // Cross-source scalar priority gate
            // ------------------------------------------------------------
            // cross-source HigherPriority가 낮은 source group을 제외한다
            // (EffectTestSequence > ManualTest > TimelineJson).
            // 최고 priority를 먼저 구해 낮은 priority source의 cue는 catalog에 복사하지 않는다.
            // ------------------------------------------------------------
            int maxEnabledSourcePriority = int.MinValue;
            // First pass finds the highest priority among enabled sources that have cues; the
            // second pass copies only that group.
            for (int sourceIndex = 0; sourceIndex < cueEntities.Length; sourceIndex++)
            {
                var sourceEntity = cueEntities[sourceIndex];
                var sourcePlayback = state.EntityManager.GetComponentData<StageLightCuePlayback>(sourceEntity);
                var sourceCues = state.EntityManager.GetBuffer<StageLightCueElement>(sourceEntity, isReadOnly: false);
                if (sourcePlayback.enabled == 0 || sourceCues.Length == 0) continue;

                var sourceKind = state.EntityManager.HasComponent<StageLightCueSource>(sourceEntity)
                    ? state.EntityManager.GetComponentData<StageLightCueSource>(sourceEntity).kind
                    : StageLightCueSourceKind.Unknown;
                // Example: ManualTest and TimelineJson sources both enabled give a maximum of 2,
                // so only the ManualTest cues are copied.
                maxEnabledSourcePriority = math.max(maxEnabledSourcePriority, GetSourcePriority(sourceKind));
            }

            for (int sourceIndex = 0; sourceIndex < cueEntities.Length; sourceIndex++)
            {
                var sourceEntity = cueEntities[sourceIndex];
                var sourcePlayback = state.EntityManager.GetComponentData<StageLightCuePlayback>(sourceEntity);
                var sourceCues = state.EntityManager.GetBuffer<StageLightCueElement>(sourceEntity, isReadOnly: false);

                // Disabled or empty sources are never copied but still pass on their reset
                // request.
                if (sourcePlayback.enabled == 0 || sourceCues.Length == 0)
                {
                    if (sourcePlayback.resetWhenDisabled != 0)
                        newCatalogState.shouldResetWhenDisabled = 1;
                    continue;
                }

                // Set before the priority check, so an enabled lower-priority source still marks
                // playback as enabled even though its cues are skipped.
                newCatalogState.hasEnabledPlayback = 1;

                var beforeCount = catalogBuffer.Length;
                var sourceKind2 = state.EntityManager.HasComponent<StageLightCueSource>(sourceEntity)
                    ? state.EntityManager.GetComponentData<StageLightCueSource>(sourceEntity).kind
                    : StageLightCueSourceKind.Unknown;

                // Sources of equal priority are all kept, appended in query order.
                if (maxEnabledSourcePriority != int.MinValue &&
                    GetSourcePriority(sourceKind2) != maxEnabledSourcePriority)
                {
                    continue;
                }

                int writeIndex = beforeCount;
                // The helper may grow the buffer past the cues it writes; trimming to the returned
                // index drops the slots reserved for disabled cues.
                writeIndex = CopyEnabledCuesToCatalog(catalogBuffer, writeIndex, sourceCues, sourcePlayback.playbackStartTimeSec);
                catalogBuffer.ResizeUninitialized(writeIndex);
            }

            newCatalogState.cueCount = catalogBuffer.Length;
            state.EntityManager.SetComponentData(catalogEntity, newCatalogState);
            m_CatalogAppliedClockHash = clockRevisionHash;
            return newCatalogState;
        }

        /// <summary>
        /// Grows the buffer to writeIndex plus the cue count, writes the enabled cues in order with
        /// the source's playback start, and returns the next free index. Example: writeIndex 3 with
        /// 5 cues, 2 disabled: length becomes 8, three cues are written at 3 to 5, and 6 is
        /// returned for the caller to trim to.
        /// </summary>
        private static int CopyEnabledCuesToCatalog(
            DynamicBuffer<StageLightCueCatalogElement> catalogBuffer,
            int writeIndex,
            DynamicBuffer<StageLightCueElement> cues,
            double playbackStartTimeSec)
        {
            int requiredLength = writeIndex + cues.Length;
            if (catalogBuffer.Length < requiredLength)
                catalogBuffer.ResizeUninitialized(requiredLength);

            for (int i = 0; i < cues.Length; i++)
            {
                var cue = cues[i];
                if (cue.enabled == 0) continue;
                catalogBuffer[writeIndex++] = new StageLightCueCatalogElement
                {
                    cue = cue,
                    playbackStartTimeSec = playbackStartTimeSec
                };
            }

            return writeIndex;
        }


        /// <summary>
        /// Hashes identity, Version, enablement, reset flag, cue count and source identity per
        /// entity, but not individual cue fields; a source with an empty buffer counts the cues of
        /// its prepared timeline array instead.
        /// </summary>
        private static int BuildContentRevisionHash(ref SystemState state, NativeArray<Entity> cueEntities)
        {
            int hash = 17;
            for (int i = 0; i < cueEntities.Length; i++)
            {
                var entity = cueEntities[i];
                var playback = state.EntityManager.GetComponentData<StageLightCuePlayback>(entity);
                var cues = state.EntityManager.GetBuffer<StageLightCueElement>(entity, isReadOnly: true);
                int sourceHash = 0;
                int cueCount = cues.Length;
                if (state.EntityManager.HasComponent<StageLightCueSource>(entity))
                {
                    var source = state.EntityManager.GetComponentData<StageLightCueSource>(entity);
                    // The kind is folded in as a byte next to the source hash, so a kind change
                    // with the same hash still alters the revision.
                    sourceHash = HashCombine(source.sourceHash, (byte)source.kind);

                    // 버퍼가 비어 있으면 prepared timeline registry에 있는 cue 수를
                    // content revision에 반영한다.
                    if (cueCount == 0 &&
                        Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline
                            .StageLightPreparedTimelineRegistry.TryGetCueArray(source.sourceHash, out var runtimeCues))
                    {
                        cueCount = runtimeCues.Length;
                    }
                }
                hash = HashCombine(hash, entity.Index);
                hash = HashCombine(hash, entity.Version);
                hash = HashCombine(hash, playback.enabled);
                hash = HashCombine(hash, playback.resetWhenDisabled);
                hash = HashCombine(hash, cueCount);
                hash = HashCombine(hash, sourceHash);
            }
            return hash;
        }

        /// <summary>
        /// Uses only entity index, playback version and playback start time, so changing the start
        /// time or bumping the version triggers a rebuild without touching the content revision.
        /// </summary>
        private static int BuildClockRevisionHash(ref SystemState state, NativeArray<Entity> cueEntities)
        {
            int hash = 17;
            for (int i = 0; i < cueEntities.Length; i++)
            {
                var entity = cueEntities[i];
                var playback = state.EntityManager.GetComponentData<StageLightCuePlayback>(entity);

                hash = HashCombine(hash, entity.Index);
                hash = HashCombine(hash, playback.version);
                hash = HashCombine(hash, playback.playbackStartTimeSec.GetHashCode());
            }
            return hash;
        }

        /// <summary>
        /// Produces the sourceHash stored on the catalog state; it combines playback fields, cue
        /// count and a content hash per entity in query order.
        /// </summary>
        private static int BuildSourceHash(ref SystemState state, NativeArray<Entity> cueEntities)
        {
            int hash = 17;
            for (int i = 0; i < cueEntities.Length; i++)
            {
                var entity = cueEntities[i];
                var playback = state.EntityManager.GetComponentData<StageLightCuePlayback>(entity);
                int sourceHash = 0;
                int sourceKind = 0;

                if (state.EntityManager.HasComponent<StageLightCueSource>(entity))
                {
                    var source = state.EntityManager.GetComponentData<StageLightCueSource>(entity);
                    // Despite its name, sourceKind holds the source hash combined with the kind,
                    // not the kind alone.
                    sourceKind = HashCombine(source.sourceHash, (byte)source.kind);
                    sourceHash = source.sourceHash;
                }

                var cues = state.EntityManager.GetBuffer<StageLightCueElement>(entity, isReadOnly: false);
                int cueCount = cues.Length;
                // 버퍼가 비어 있으면 prepared timeline registry의 cue 수로 폴백한다.
                if (sourceHash != 0 &&
                    cueCount == 0 &&
                    Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline
                        .StageLightPreparedTimelineRegistry.TryGetCueArray(sourceHash,
                            out var runtimeCues))
                {
                    cueCount = runtimeCues.Length;
                }

                int cueContentHash;
                if (sourceHash != 0)
                {
                    // source hash가 있으면 개별 cue 내용 대신 source hash를 content hash로 사용한다.
                    cueContentHash = sourceHash;
                }
                else
                {
                    cueContentHash = 17;
                    // Without a source hash, every cue's stable hash is folded in order, so
                    // editing one cue changes the result.
                    for (int c = 0; c < cues.Length; c++)
                        cueContentHash = HashCombine(cueContentHash, StageLightEffectMath.ComputeCueStableHash(cues[c]));
                }

                hash = HashCombine(hash, entity.Index);
                hash = HashCombine(hash, playback.enabled);
                hash = HashCombine(hash, playback.resetWhenDisabled);
                hash = HashCombine(hash, playback.version);
                hash = HashCombine(hash, playback.playbackStartTimeSec.GetHashCode());
                hash = HashCombine(hash, cueCount);
                hash = HashCombine(hash, cueContentHash);
                hash = HashCombine(hash, sourceKind);
            }
            return hash;
        }

        /// <summary>
        /// Folds the five catalog state fields into one value in a fixed order; OnUpdate combines
        /// it with the applied clock hash to form the active key.
        /// </summary>
        private static int ComputeActiveCatalogHash(in StageLightCueCatalogState catalogState)
        {
            return HashCombine(
                HashCombine(
                    HashCombine(
                        HashCombine(
                            HashCombine(17, catalogState.sourceHash),
                            catalogState.sourceEntityCount),
                        catalogState.cueCount),
                    catalogState.hasEnabledPlayback),
                catalogState.shouldResetWhenDisabled);
        }

        /// <summary>
        /// Higher numbers win the priority gate; Unknown and any other kind get 0, the lowest.
        /// </summary>
        private static int GetSourcePriority(StageLightCueSourceKind kind)
        {
            switch (kind)
            {
                case StageLightCueSourceKind.EffectTestSequence:
                    return 3;
                case StageLightCueSourceKind.ManualTest:
                    return 2;
                case StageLightCueSourceKind.TimelineJson:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Multiply by 397 and XOR, wrapping on overflow in the unchecked context; every chain
        /// starts from 17. Example: HashCombine(17, 5) is 6749 XOR 5, which is 6744.
        /// </summary>
        private static int HashCombine(int a, int b) => unchecked((a * 397) ^ b);

        /// <summary>
        /// One index per catalog entry: it records the cue's next world-time transition and, if the
        /// cue is live, its normalized time and active flag.
        /// </summary>
        [BurstCompile]
        private struct BuildActiveCueListJob : IJobFor
        {
            [ReadOnly] public NativeArray<StageLightCueCatalogElement> catalog;
            public NativeArray<byte> activeFlags;
            public NativeArray<float> normalizedTimes;
            public NativeArray<double> nextTransitions;
            public double elapsedSec;

            public void Execute(int index)
            {
                var source = catalog[index];
                var cue = source.cue;
                // Set before any early return, so disabled cues contribute +infinity and never
                // lower the minimum.
                nextTransitions[index] = double.PositiveInfinity;
                if (cue.enabled == 0) return;

                double playbackElapsed = source.playbackStartTimeSec != 0.0
                    ? elapsedSec - source.playbackStartTimeSec
                    : elapsedSec;
                // Before the source's playback start, cues are evaluated at local time 0 rather
                // than at a negative time.
                if (playbackElapsed < 0.0) playbackElapsed = 0.0;

                // 활성 구간은 cue의 시작 시각과 loop가 아닌 cue의 종료 시각에서만 바뀌므로, 각 worker가
                // 다음 transition 후보를 직접 기록해 후속 O(n) 탐색을 제거한다.
                double visibleStart = cue.startTimeSec - cue.timeOffsetSec;
                // The 0.01 floor keeps a zero or negative duration from producing an end at or
                // before the start.
                double duration = math.max(0.01f, cue.durationSec);
                double transition = double.PositiveInfinity;
                // Example: playback start 100, elapsed 103, cue start 5, offset 1: visible start
                // is 4 and local time 3 is before it, so the transition is 4, stored below as
                // world time 104.
                if (playbackElapsed < visibleStart)
                {
                    transition = visibleStart;
                }
                else if (cue.loop == 0 && playbackElapsed < visibleStart + duration)
                {
                    transition = visibleStart + duration;
                }

                // Local transition times are moved back into world time so OnUpdate can compare
                // them with ElapsedTime.
                if (!double.IsPositiveInfinity(transition))
                {
                    nextTransitions[index] = source.playbackStartTimeSec != 0.0
                        ? source.playbackStartTimeSec + transition
                        : transition;
                }

                // Whether the cue is live is decided by TryGetNormalizedTime; the transition above
                // is recorded either way.
                if (!StageLightEffectMath.TryGetNormalizedTime(cue, (float)playbackElapsed, out float normalized)) return;
                normalizedTimes[index] = normalized;
                activeFlags[index] = 1;
            }
        }

        /// <summary>
        /// Same per-cue logic as BuildActiveCueListJob, but reads raw source cues and applies one
        /// playback start shared by all of them, for the single-source path.
        /// </summary>
        [BurstCompile]
        private struct BuildActiveCueListFromSourceJob : IJobFor
        {
            [ReadOnly] public NativeArray<StageLightCueElement> sourceCues;
            public NativeArray<byte> activeFlags;
            public NativeArray<float> normalizedTimes;
            public NativeArray<double> nextTransitions;
            public double elapsedSec;
            public double playbackStartTimeSec;

            public void Execute(int index)
            {
                var cue = sourceCues[index];
                nextTransitions[index] = double.PositiveInfinity;
                if (cue.enabled == 0) return;

                double playbackElapsed = playbackStartTimeSec != 0.0
                    ? elapsedSec - playbackStartTimeSec
                    : elapsedSec;
                if (playbackElapsed < 0.0) playbackElapsed = 0.0;

                double visibleStart = cue.startTimeSec - cue.timeOffsetSec;
                double duration = math.max(0.01f, cue.durationSec);
                double transition = double.PositiveInfinity;
                if (playbackElapsed < visibleStart) transition = visibleStart;
                else if (cue.loop == 0 && playbackElapsed < visibleStart + duration) transition = visibleStart + duration;
                if (!double.IsPositiveInfinity(transition))
                    nextTransitions[index] = playbackStartTimeSec != 0.0 ? playbackStartTimeSec + transition : transition;

                if (!StageLightEffectMath.TryGetNormalizedTime(cue, (float)playbackElapsed, out float normalized)) return;
                normalizedTimes[index] = normalized;
                activeFlags[index] = 1;
            }
        }
    }
}
