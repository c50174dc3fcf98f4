/*
 * Resolves each stage-light beam's shape from the active cue set. It writes the resulting
 * transform, cone, attenuation, derived runtime, GPU effect parameters and resolved state onto
 * beam entities, and raises dirty flags only for values that moved. OnUpdate reads the cue
 * singleton, hashes the catalog and shape-profile context, and asks a run gate whether a resolve
 * is needed. It then schedules a parallel pass over all beams for cues without a light-id target.
 * After that comes a single-threaded pass that reaches beams through a cached binding map for cues
 * naming a light. Both jobs share the cue and profile arrays and chain on state.Dependency, so the
 * second writes after the first.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Elrenex.Features.Client.StageLight;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Profiling;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(StageLightColorIntensityResolverSystem))]
    public partial struct StageLightShapeResolverSystem : ISystem
    {
        /// <summary>
        /// Singleton carrying StageLightActiveCueSet and its cue buffer; OnUpdate reads it with
        /// GetSingletonEntity, which requires exactly one matching entity.
        /// </summary>
        private EntityQuery m_ActiveCueQuery;
        /// <summary>
        /// Lists the same components ResolveShapeJob.Execute takes; the full pass is scheduled over
        /// it, and its entity count feeds the context hash.
        /// </summary>
        private EntityQuery m_BeamQuery;
        /// <summary>
        /// Optional singleton; when it is absent, both jobs get a zero-length profile array
        /// instead.
        /// </summary>
        private EntityQuery m_ShapeProfileQuery;
        /// <summary>
        /// Optional catalog singleton; only its version, source hash and beam count are read, and
        /// only into the context hash.
        /// </summary>
        private EntityQuery m_CatalogQuery;
        /// <summary>
        /// These four fields are passed by ref to the run gate on every resolve attempt, so they
        /// carry whatever the gate left in them from the previous frame.
        /// </summary>
        private int m_LastGpuActiveCueStableHash;
        private int m_LastGpuResolveContextHash;
        private byte m_LastGpuHasEnabledPlayback;
        private byte m_LastGpuShouldResetWhenDisabled;
        /// <summary>
        /// Binding cache for light-targeted cues: rebuilt only on frames that have such cues, and
        /// its map, entity and binding arrays are handed to the direct-light job.
        /// </summary>
        private StageLightDirectLightBindingCache m_DirectLightCache;

        /// <summary>
        /// Queries are built once; OnUpdate checks each one for emptiness before asking for its
        /// singleton.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            m_ActiveCueQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightActiveCueSet>(),
                ComponentType.ReadOnly<StageLightActiveCueElement>());
            m_ShapeProfileQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightShapeProfileConfigState>(),
                ComponentType.ReadOnly<StageLightShapeProfileElement>());
            m_BeamQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightBeamBinding>(),
                ComponentType.ReadOnly<StageLightBaseBeamState>(),
                ComponentType.ReadWrite<LocalToWorld>(),
                ComponentType.ReadWrite<BeamCone>(),
                ComponentType.ReadWrite<BeamAttenuationData>(),
                ComponentType.ReadWrite<BeamRuntimeState>(),
                ComponentType.ReadWrite<BeamStageLightGpuEffectData>(),
                ComponentType.ReadWrite<BeamDirtyState>(),
                ComponentType.ReadWrite<BeamShapeRuntime>(),
                ComponentType.ReadWrite<StageLightResolvedBeamState>());
            m_CatalogQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightCatalog>());
        }

        public void OnDestroy(ref SystemState state)
        {
            // Releases the native storage held by the direct-light cache.
            m_DirectLightCache.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Diagnostics switch that stops all shape work, leaving the last written values in
            // place.
            if (BeamRuntimeDiagnosticsToggles.DisableShapeUpdates) return;

            // Checked before GetSingletonEntity, which would fail on an empty query; with no beams
            // there is nothing to resolve.
            if (m_ActiveCueQuery.IsEmptyIgnoreFilter || m_BeamQuery.IsEmptyIgnoreFilter)
                return;

            var activeCueEntity = m_ActiveCueQuery.GetSingletonEntity();
            var activeCueSet = state.EntityManager.GetComponentData<StageLightActiveCueSet>(activeCueEntity);
            // With playback off and no reset requested, beams keep their last resolved shape. With
            // playback off but a reset requested, the jobs still run with hasEnabledPlayback 0, so
            // no cue is applied and every beam resolves with shape Unknown.
            if (activeCueSet.hasEnabledPlayback == 0 && activeCueSet.shouldResetWhenDisabled == 0)
                return;

            var beamEntityCount = m_BeamQuery.CalculateEntityCount();
            // A change in beam count, catalog or profile config alters this hash, which forces a
            // resolve even when the cue set itself is unchanged.
            var resolveContextHash = ComputeShapeResolveContextHash(ref state, beamEntityCount, m_ShapeProfileQuery, m_CatalogQuery);
            // Read once and copied into both jobs as a byte, so both passes take the same GPU or
            // CPU path this frame.
            var preferGpuStageLightEffects = BeamGpuIndirectRenderSystem.ShouldUseGpuStageLightEffects();
            // The gate receives the cue set, the context hash and the four remembered fields by
            // ref; when it reports a skip, no job is scheduled and every beam keeps its state.
            if (StageLightResolverRunGate.ShouldSkipStableResolve(
                    in activeCueSet,
                    resolveContextHash,
                    false,
                    ref m_LastGpuActiveCueStableHash,
                    ref m_LastGpuResolveContextHash,
                    ref m_LastGpuHasEnabledPlayback,
                    ref m_LastGpuShouldResetWhenDisabled))
            {
                return;
            }

            var activeBuffer = state.EntityManager.GetBuffer<StageLightActiveCueElement>(activeCueEntity, true);
            // AsNativeArray aliases the buffer's memory rather than copying it, so no structural
            // change may touch this entity while the jobs read it.
            var activeCues = activeBuffer.AsNativeArray();
            // emptyShapeProfiles is created only when no profile singleton exists, which lets the
            // end of OnUpdate dispose exactly the array it allocated and never the buffer alias.
            NativeArray<StageLightShapeProfileElement> emptyShapeProfiles = default;
            NativeArray<StageLightShapeProfileElement> shapeProfiles = default;
            if (!m_ShapeProfileQuery.IsEmptyIgnoreFilter)
            {
                var shapeProfileEntity = m_ShapeProfileQuery.GetSingletonEntity();
                var shapeProfileBuffer = state.EntityManager.GetBuffer<StageLightShapeProfileElement>(shapeProfileEntity, true);
                shapeProfiles = shapeProfileBuffer.AsNativeArray();
            }
            else
            {
                // A created zero-length TempJob array gives both jobs a valid container;
                // ResolveShapeProfile then sees no profiles at all.
                emptyShapeProfiles = new NativeArray<StageLightShapeProfileElement>(0, Allocator.TempJob);
                shapeProfiles = emptyShapeProfiles;
            }

            // hasEnabledPlayback 0 makes the job skip its cue loop, so every beam falls back to
            // shape Unknown.
            var job = new ResolveShapeJob
            {
                activeCues = activeCues,
                shapeProfiles = shapeProfiles,
                hasEnabledPlayback = activeCueSet.hasEnabledPlayback,
                preferGpuStageLightEffects = preferGpuStageLightEffects ? (byte)1 : (byte)0
            };
            // Stays equal to the full beam count; it is used only in the report below.
            var directLightFilteredCount = beamEntityCount;
            // The direct-light pass runs only when playback is on and the cue set marks at least
            // one light-targeted cue.
            var hasDirectLightCues = activeCueSet.hasEnabledPlayback != 0 && activeCueSet.hasDirectLightHashCue != 0;

            if (hasDirectLightCues)
            {
                using (s_DirectLightPathMarker.Auto())
                {
                    // Rebuilt on the main thread before any job is scheduled, so the arrays later
                    // given to the direct-light job match the current beams and catalog.
                    m_DirectLightCache.RebuildIfNeeded(ref state, m_BeamQuery, m_CatalogQuery);
                }
            }

            using (s_FullPassJobMarker.Auto())
            {
                // The handle replaces state.Dependency, so the direct-light job and the profile
                // disposal both wait for this pass.
                state.Dependency = job.ScheduleParallel(m_BeamQuery, state.Dependency);
            }

            if (hasDirectLightCues)
            {
                using (s_DirectLightPathMarker.Auto())
                {
                    var directLightJob = new StageLightDirectLightShapeJob
                    {
                        activeCues = activeCues,
                        shapeProfiles = shapeProfiles,
                        directLightScopeHashToBindingIndex = m_DirectLightCache.directLightScopeHashToBindingIndex,
                        entities = m_DirectLightCache.entities,
                        bindings = m_DirectLightCache.bindings,
                        baseStateLookup = state.GetComponentLookup<StageLightBaseBeamState>(true),
                        ltwLookup = state.GetComponentLookup<LocalToWorld>(false),
                        coneLookup = state.GetComponentLookup<BeamCone>(false),
                        attenuationLookup = state.GetComponentLookup<BeamAttenuationData>(false),
                        runtimeLookup = state.GetComponentLookup<BeamRuntimeState>(false),
                        gpuEffectLookup = state.GetComponentLookup<BeamStageLightGpuEffectData>(false),
                        dirtyLookup = state.GetComponentLookup<BeamDirtyState>(false),
                        shapeRuntimeLookup = state.GetComponentLookup<BeamShapeRuntime>(false),
                        resolvedLookup = state.GetComponentLookup<StageLightResolvedBeamState>(false),
                        preferGpuStageLightEffects = preferGpuStageLightEffects ? (byte)1 : (byte)0
                    };
                    // Chained after the full pass, and it writes the same components through
                    // lookups, so its results for targeted beams land on top of the full-pass
                    // results. Running as one IJob keeps writes from several cues to one entity in
                    // cue order.
                    state.Dependency = directLightJob.Schedule(state.Dependency);
                }
            }

            // Reports the beam count in the third slot and zero in the other three.
            BeamPerfInstrumentationRuntime.ReportStageDirtyProducers(0, 0, directLightFilteredCount, 0);
            // IsCreated is true only on frames that took the allocation branch; disposal is
            // chained after both jobs so neither reads a freed array.
            if (emptyShapeProfiles.IsCreated)
            {
                state.Dependency = emptyShapeProfiles.Dispose(state.Dependency);
            }
        }

        /// <summary>
        /// Folds the beam count, the catalog's version, source hash and beam count, and the profile
        /// config's version and source hash into one int. Each step is (hash * 397) ^ value, since
        /// * binds tighter than ^. With 17 and a beam count of 5, the first step gives 6749 ^ 5 =
        /// 6744. A missing singleton just skips its terms, so adding or removing one also changes
        /// the result.
        /// </summary>
        private static int ComputeShapeResolveContextHash(
            ref SystemState state,
            int beamEntityCount,
            EntityQuery shapeProfileQuery,
            EntityQuery catalogQuery)
        {
            // Lets the multiplications wrap on overflow instead of throwing in checked builds.
            unchecked
            {
                var hash = 17;
                hash = hash * 397 ^ beamEntityCount;

                if (!catalogQuery.IsEmptyIgnoreFilter)
                {
                    var catalogEntity = catalogQuery.GetSingletonEntity();
                    var catalog = state.EntityManager.GetComponentData<StageLightCatalog>(catalogEntity);
                    hash = hash * 397 ^ catalog.version;
                    hash = hash * 397 ^ catalog.sourceHash;
                    hash = hash * 397 ^ catalog.beamCount;
                }

                if (!shapeProfileQuery.IsEmptyIgnoreFilter)
                {
                    var shapeProfileEntity = shapeProfileQuery.GetSingletonEntity();
                    var shapeProfileState = state.EntityManager.GetComponentData<StageLightShapeProfileConfigState>(shapeProfileEntity);
                    hash = hash * 397 ^ shapeProfileState.version;
                    hash = hash * 397 ^ shapeProfileState.sourceHash;
                }

                return hash;
            }
        }

        /// <summary>
        /// Static markers shared by all instances. They time main-thread scheduling and the cache
        /// rebuild, not the jobs' own run time.
        /// </summary>
        private static readonly ProfilerMarker s_FullPassJobMarker = new ProfilerMarker("Shape.FullPassJob");
        private static readonly ProfilerMarker s_DirectLightPathMarker = new ProfilerMarker("Shape.DirectLightPath");

        [BurstCompile]
        partial struct ResolveShapeJob : IJobEntity
        {
            /// <summary>
            /// Same read-only views the direct-light job receives; both jobs only read them.
            /// </summary>
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            [ReadOnly] public NativeArray<StageLightShapeProfileElement> shapeProfiles;
            /// <summary>
            /// Zero makes Execute ignore every cue.
            /// </summary>
            public byte hasEnabledPlayback;
            public byte preferGpuStageLightEffects;

            /// <summary>
            /// For one beam, picks the last cue in buffer order that passes every filter, then
            /// derives cone, attenuation, transform and GPU parameters from base state. Each result
            /// is compared with the current value, so dirty flags mark only real changes.
            /// </summary>
            private void Execute(
                in StageLightBeamBinding binding,
                in StageLightBaseBeamState baseState,
                ref LocalToWorld ltw,
                ref BeamCone cone,
                ref BeamAttenuationData attenuation,
                ref BeamRuntimeState runtime,
                ref BeamStageLightGpuEffectData gpuEffect,
                ref BeamDirtyState dirty,
                ref BeamShapeRuntime shapeRuntime,
                ref StageLightResolvedBeamState resolved)
            {
                // These defaults stand when playback is off or no cue matches this beam.
                var resolvedShape = StageLightBeamShape.Unknown;
                var shapeOwner = StageLightEffectOwner.None;
                var shapeApplyTarget = StageLightApplyTarget.None;
                var shapeStartTimeSec = 0f;
                var shapeDurationSec = -1f;

                // Starts from a copy of the current GPU data with the three shape parameter
                // vectors cleared. A beam without a shape therefore ends with zero shape
                // parameters, while the struct's other fields carry over unchanged.
                var folded = gpuEffect;
                folded.shapeEffectParams0 = float4.zero;
                folded.shapeEffectParams1 = float4.zero;
                folded.shapeEffectParams2 = float4.zero;
                var packGpuLifecycle = preferGpuStageLightEffects != 0;

                if (hasEnabledPlayback != 0)
                {
                    // The loop never breaks, so a later matching cue overwrites an earlier one.
                    // For example, if cues 0 and 2 both match, the shape, owner and timing come
                    // from cue 2.
                    for (var i = 0; i < activeCues.Length; i++)
                    {
                        var cue = activeCues[i].cue;
                        // Light-targeted cues are left to the direct-light job.
                        if (cue.targetLightIdHash != 0) continue;
                        if (cue.targetShape == StageLightBeamShape.Unknown) continue;
                        if (!StageLightEffectMath.MatchesLayer(in cue, in binding)) continue;
                        if (!StageLightEffectMath.MatchesGroup(in cue, in binding)) continue;
                        if (!StageLightEffectMath.MatchesLight(in cue, in binding)) continue;
                        // Receives the whole array and this cue's index, so the check can weigh
                        // this cue against the others for the same binding.
                        if (StageLightEffectMath.IsNarrowEffectSuppressed(activeCues, i, in binding)) continue;

                        resolvedShape = cue.targetShape;
                        shapeOwner = StageLightEffectMath.ResolveShapeOwner(in cue);
                        shapeApplyTarget = StageLightApplyTarget.Beam;
                        shapeStartTimeSec = StageLightEffectMath.GetEffectiveStartTimeSec(in cue);
                        shapeDurationSec = StageLightEffectMath.GetSignedDurationSec(in cue);
                    }
                }

                // Looked up even for Unknown. When no profile is found, the shape fields are
                // cleared, but the start time and duration taken from the cue remain.
                var shapeProfile = StageLightEffectMath.ResolveShapeProfile(resolvedShape, shapeProfiles);
                if (!shapeProfile.hasProfile)
                {
                    resolvedShape = StageLightBeamShape.Unknown;
                    shapeOwner = StageLightEffectOwner.None;
                    shapeApplyTarget = StageLightApplyTarget.None;
                }

                // Computed on both paths: resolved.scale always includes it, while the render
                // matrix includes it only on the CPU path.
                var profileTransformScale = StageLightEffectMath.ResolveShapeProfileScale(in shapeProfile);
                // GPU path: shape parameters go into folded, and cone and attenuation stay at
                // their base values.
                if (packGpuLifecycle)
                {
                    StageLightEffectMath.WriteShapeProfileGpuParams(
                        resolvedShape,
                        in shapeProfile,
                        shapeStartTimeSec,
                        shapeDurationSec,
                        ref folded);
                }

                // Each frame starts from base state, so profile effects never accumulate across
                // frames.
                var cpuCone = baseState.cone;
                var cpuAttenuation = baseState.attenuation;
                if (!packGpuLifecycle)
                {
                    StageLightEffectMath.ApplyShapeProfile(in shapeProfile, ref cpuCone, ref cpuAttenuation);
                }

                var sanitizedScale = StageLightEffectMath.SanitizeScale(baseState.scale);
                var resolvedScale = sanitizedScale * profileTransformScale;
                // Example: a sanitized scale of 2 with profile scale 1.5 gives resolvedScale 3.
                // The GPU path renders at 2, the CPU path at 3, and resolved.scale stores 3 either
                // way.
                var renderScale = packGpuLifecycle ? sanitizedScale : resolvedScale;
                // Position and rotation are read from resolved state as they stand; this job
                // writes only the scale and shape fields of it. Rotation is normalized before TRS.
                var desiredMatrix = float4x4.TRS(
                    resolved.position,
                    StageLightEffectMath.NormalizeQuaternion(resolved.rotation),
                    renderScale);
                var localDirtyFlags = BeamDirtyFlags.None;

                // Tolerant comparison; only a real matrix change writes ltw and raises Transform
                // and GpuPayload.
                if (!StageLightEffectMath.NearlyEqual(in ltw.Value, in desiredMatrix))
                {
                    ltw.Value = desiredMatrix;
                    localDirtyFlags |= BeamDirtyFlags.Transform | BeamDirtyFlags.GpuPayload;
                }

                // All change tests are taken before any assignment, so each one compares against
                // the beam's state from before this update.
                var coneChanged = !StageLightEffectMath.NearlyEqual(in cone, in cpuCone);
                var attenuationChanged = !StageLightEffectMath.NearlyEqual(in attenuation, in cpuAttenuation);
                var cachedShapeType = shapeRuntime.shapeType;
                var desiredShapeType = StageLightEffectMath.ToShapeBeamType(resolvedShape);
                var typeChanged = cachedShapeType != desiredShapeType;

                if (coneChanged)
                {
                    cone = cpuCone;
                    localDirtyFlags |= BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation | BeamDirtyFlags.GpuPayload;
                }

                if (attenuationChanged)
                {
                    attenuation = cpuAttenuation;
                    localDirtyFlags |= BeamDirtyFlags.Attenuation | BeamDirtyFlags.GpuPayload;
                }

                bool derivedChanged = false;
                // Derived runtime is recomputed only on the CPU path and only when one of its
                // inputs changed; on the GPU path the runtime state is left untouched.
                if (!packGpuLifecycle && (coneChanged || attenuationChanged || typeChanged))
                {
                    derivedChanged = StageLightEffectMath.ApplyDerivedRuntime(in cpuCone, in cpuAttenuation, ref runtime);
                    if (derivedChanged)
                    {
                        localDirtyFlags |= BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation | BeamDirtyFlags.GpuPayload;
                    }
                }

                // Compares against the untouched gpuEffect parameter, so clearing the shape
                // vectors alone counts as a change when they were non-zero.
                var gpuEffectChanged = !StageLightEffectMath.NearlyEqual(in gpuEffect, in folded);
                if (gpuEffectChanged)
                {
                    gpuEffect = folded;
                    localDirtyFlags |= BeamDirtyFlags.GpuPayload;
                }

                if (typeChanged)
                {
                    shapeRuntime.shapeType = desiredShapeType;
                    localDirtyFlags |= BeamDirtyFlags.Cone | BeamDirtyFlags.GpuPayload;
                }

                // Bits are only ORed in; nothing here clears them, so flags already set by others
                // or in earlier frames survive.
                if (localDirtyFlags != 0)
                {
                    dirty.flags |= localDirtyFlags;
                }

                // All four resolved fields are written together whenever any one of them differs.
                if (!StageLightEffectMath.NearlyEqual(resolved.scale, resolvedScale) ||
                    resolved.shape != resolvedShape ||
                    resolved.shapeOwner != shapeOwner ||
                    resolved.shapeApplyTarget != shapeApplyTarget)
                {
                    resolved.scale = resolvedScale;
                    resolved.shape = resolvedShape;
                    resolved.shapeOwner = shapeOwner;
                    resolved.shapeApplyTarget = shapeApplyTarget;
                }
            }
        }

        /// <summary>
        /// Applies light-targeted cues. For each cue it looks up binding indices by scope hash and
        /// runs the same per-beam steps as the full pass on each binding that passes the filters.
        /// Components are copied into locals through lookups, and only changed ones are stored
        /// back.
        /// </summary>
        [BurstCompile]
        struct StageLightDirectLightShapeJob : IJob
        {
            [ReadOnly] public NativeArray<StageLightActiveCueElement> activeCues;
            [ReadOnly] public NativeArray<StageLightShapeProfileElement> shapeProfiles;
            /// <summary>
            /// One scope hash can map to several indices; entities and bindings are parallel arrays
            /// addressed by those indices.
            /// </summary>
            [ReadOnly] public NativeParallelMultiHashMap<int, int> directLightScopeHashToBindingIndex;
            [ReadOnly] public NativeArray<Entity> entities;
            [ReadOnly] public NativeArray<StageLightBeamBinding> bindings;
            [ReadOnly] public ComponentLookup<StageLightBaseBeamState> baseStateLookup;
            /// <summary>
            /// Writable lookups; each is stored through only when its value changed.
            /// </summary>
            public ComponentLookup<LocalToWorld> ltwLookup;
            public ComponentLookup<BeamCone> coneLookup;
            public ComponentLookup<BeamAttenuationData> attenuationLookup;
            public ComponentLookup<BeamRuntimeState> runtimeLookup;
            public ComponentLookup<BeamStageLightGpuEffectData> gpuEffectLookup;
            public ComponentLookup<BeamDirtyState> dirtyLookup;
            public ComponentLookup<BeamShapeRuntime> shapeRuntimeLookup;
            public ComponentLookup<StageLightResolvedBeamState> resolvedLookup;
            public byte preferGpuStageLightEffects;

            public void Execute()
            {
                // Cues run in buffer order and write through to the components, so a later cue
                // reaching the same entity overwrites an earlier one, as in the full pass.
                for (var i = 0; i < activeCues.Length; i++)
                {
                    var cue = activeCues[i].cue;
                    // The inverse of the full pass's filter: only cues naming a light are handled
                    // here.
                    if (cue.targetLightIdHash == 0) continue;
                    if (cue.targetShape == StageLightBeamShape.Unknown) continue;

                    var key = StageLightEffectMath.ResolveDirectLightScopeHash(in cue);
                    // A scope hash with no entry means the cue reaches no beam this frame.
                    if (!directLightScopeHashToBindingIndex.TryGetFirstValue(key, out var bindingIndex, out var iter)) continue;

                    do
                    {
                        // The unsigned cast rejects negative and too-large indices in one compare,
                        // since -1 becomes 4294967295. Inside do-while, continue jumps to the
                        // while condition, so the next index is tried rather than the cue being
                        // abandoned.
                        if ((uint)bindingIndex >= (uint)bindings.Length) continue;

                        var binding = bindings[bindingIndex];
                        // Layer/effectGroup/lightId scoping only. Do NOT apply targetLightIdHash == 0 branches.
                        if (!StageLightEffectMath.MatchesLayer(in cue, in binding)) continue;
                        if (!StageLightEffectMath.MatchesGroup(in cue, in binding)) continue;
                        if (!StageLightEffectMath.MatchesLight(in cue, in binding)) continue;
                        if (StageLightEffectMath.IsNarrowEffectSuppressed(activeCues, i, in binding)) continue;

                        var entity = entities[bindingIndex];
                        // Reads current values, including any written by the full pass or by an
                        // earlier cue in this loop.
                        var baseState = baseStateLookup[entity];
                        var ltw = ltwLookup[entity];
                        var cone = coneLookup[entity];
                        var attenuation = attenuationLookup[entity];
                        var runtime = runtimeLookup[entity];
                        var gpuEffect = gpuEffectLookup[entity];
                        var dirty = dirtyLookup[entity];
                        var shapeRuntime = shapeRuntimeLookup[entity];
                        var resolved = resolvedLookup[entity];

                        var resolvedShape = cue.targetShape;
                        var shapeOwner = StageLightEffectMath.ResolveShapeOwner(in cue);
                        var shapeApplyTarget = StageLightApplyTarget.Beam;
                        var shapeStartTimeSec = StageLightEffectMath.GetEffectiveStartTimeSec(in cue);
                        var shapeDurationSec = StageLightEffectMath.GetSignedDurationSec(in cue);

                        // Starts as a copy of the current GPU data; only
                        // WriteShapeProfileGpuParams changes it here.
                        var folded = gpuEffect;
                        var packGpuLifecycle = preferGpuStageLightEffects != 0;

                        var shapeProfile = StageLightEffectMath.ResolveShapeProfile(resolvedShape, shapeProfiles);
                        if (!shapeProfile.hasProfile)
                        {
                            resolvedShape = StageLightBeamShape.Unknown;
                            shapeOwner = StageLightEffectOwner.None;
                            shapeApplyTarget = StageLightApplyTarget.None;
                        }

                        var profileTransformScale = StageLightEffectMath.ResolveShapeProfileScale(in shapeProfile);
                        if (packGpuLifecycle)
                        {
                            StageLightEffectMath.WriteShapeProfileGpuParams(
                                resolvedShape,
                                in shapeProfile,
                                shapeStartTimeSec,
                                shapeDurationSec,
                                ref folded);
                        }

                        // Same per-frame reset to base cone and attenuation as the full pass.
                        var cpuCone = baseState.cone;
                        var cpuAttenuation = baseState.attenuation;
                        if (!packGpuLifecycle)
                        {
                            StageLightEffectMath.ApplyShapeProfile(in shapeProfile, ref cpuCone, ref cpuAttenuation);
                        }

                        var sanitizedScale = StageLightEffectMath.SanitizeScale(baseState.scale);
                        var resolvedScale = sanitizedScale * profileTransformScale;
                        var renderScale = packGpuLifecycle ? sanitizedScale : resolvedScale;
                        var desiredMatrix = float4x4.TRS(
                            resolved.position,
                            StageLightEffectMath.NormalizeQuaternion(resolved.rotation),
                            renderScale);
                        var localDirtyFlags = BeamDirtyFlags.None;

                        // Kept in a variable because the write back to ltwLookup happens at the
                        // end.
                        var transformChanged = !StageLightEffectMath.NearlyEqual(in ltw.Value, in desiredMatrix);
                        if (transformChanged)
                        {
                            ltw.Value = desiredMatrix;
                            localDirtyFlags |= BeamDirtyFlags.Transform | BeamDirtyFlags.GpuPayload;
                        }

                        var coneChanged = !StageLightEffectMath.NearlyEqual(in cone, in cpuCone);
                        var attenuationChanged = !StageLightEffectMath.NearlyEqual(in attenuation, in cpuAttenuation);
                        var cachedShapeType = shapeRuntime.shapeType;
                        var desiredShapeType = StageLightEffectMath.ToShapeBeamType(resolvedShape);
                        var typeChanged = cachedShapeType != desiredShapeType;

                        if (coneChanged)
                        {
                            cone = cpuCone;
                            localDirtyFlags |= BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation | BeamDirtyFlags.GpuPayload;
                        }

                        if (attenuationChanged)
                        {
                            attenuation = cpuAttenuation;
                            localDirtyFlags |= BeamDirtyFlags.Attenuation | BeamDirtyFlags.GpuPayload;
                        }

                        var derivedChanged = false;
                        if (!packGpuLifecycle && (coneChanged || attenuationChanged || typeChanged))
                        {
                            derivedChanged = StageLightEffectMath.ApplyDerivedRuntime(in cpuCone, in cpuAttenuation, ref runtime);
                            if (derivedChanged)
                            {
                                localDirtyFlags |= BeamDirtyFlags.Cone | BeamDirtyFlags.Attenuation | BeamDirtyFlags.GpuPayload;
                            }
                        }

                        var gpuEffectChanged = !StageLightEffectMath.NearlyEqual(in gpuEffect, in folded);
                        if (gpuEffectChanged)
                        {
                            gpuEffect = folded;
                            localDirtyFlags |= BeamDirtyFlags.GpuPayload;
                        }

                        if (typeChanged)
                        {
                            shapeRuntime.shapeType = desiredShapeType;
                            localDirtyFlags |= BeamDirtyFlags.Cone | BeamDirtyFlags.GpuPayload;
                        }

                        // The dirty component is written back only when new bits were added.
                        if (localDirtyFlags != 0)
                        {
                            dirty.flags |= localDirtyFlags;
                            dirtyLookup[entity] = dirty;
                        }

                        if (!StageLightEffectMath.NearlyEqual(resolved.scale, resolvedScale) ||
                            resolved.shape != resolvedShape ||
                            resolved.shapeOwner != shapeOwner ||
                            resolved.shapeApplyTarget != shapeApplyTarget)
                        {
                            resolved.scale = resolvedScale;
                            resolved.shape = resolvedShape;
                            resolved.shapeOwner = shapeOwner;
                            resolved.shapeApplyTarget = shapeApplyTarget;
                            resolvedLookup[entity] = resolved;
                        }

                        // The locals are copies, so each changed component must be stored back
                        // through its lookup; unchanged components are not written.
                        if (transformChanged) ltwLookup[entity] = ltw;
                        if (coneChanged) coneLookup[entity] = cone;
                        if (attenuationChanged) attenuationLookup[entity] = attenuation;
                        if (!packGpuLifecycle && derivedChanged) runtimeLookup[entity] = runtime;
                        if (gpuEffectChanged) gpuEffectLookup[entity] = gpuEffect;
                        if (typeChanged)
                        {
                            shapeRuntimeLookup[entity] = shapeRuntime;
                        }
                    }
                    while (directLightScopeHashToBindingIndex.TryGetNextValue(out bindingIndex, ref iter));
                }
            }
        }
    }
}
