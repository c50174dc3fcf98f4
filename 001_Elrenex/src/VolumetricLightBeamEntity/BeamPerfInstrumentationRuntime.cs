/*
 * Collects per-frame performance figures for the beam rendering pipeline into one shared snapshot
 * and mirrors every field into Unity Profiler counters. Configure decides whether any of it runs,
 * and it can only be switched on in the editor or a development build. Each Report method goes
 * through BeginFrame with Time.frameCount, so the first report of a new frame wipes the previous
 * frame's snapshot before its own values go in. Some fields take the latest reported value and
 * others keep the largest value reported that frame. After every change, PushCounters copies the
 * whole snapshot to the counters and may log a one-line summary at a fixed frame interval.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public static partial class BeamPerfInstrumentationRuntime
    {
        /// <summary>
        /// Each counter is created once in the static initializer with the name shown in the
        /// Profiler. Beam, upload and draw figures go under the Render category, while the dirty
        /// breakdowns and stage figures go under Scripts.
        /// </summary>
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_TotalBeamsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Total Beam Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_ActiveBeamsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Active Beams", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_VisibleBeamsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Visible Beams", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyBeamsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Dirty Beam Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyRatioCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Dirty Ratio Percent", Unity.Profiling.ProfilerMarkerDataUnit.Percent);
        /// <summary>
        /// The dirty breakdown counters below use the Scripts category, unlike the Render-category
        /// totals above them.
        /// </summary>
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyAnyCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Any", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyTransformCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Transform", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyPhotometryCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Photometry", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyConeCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Cone/Shape", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyAttenuationNoiseCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Attenuation/Noise", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyGpuPayloadCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty GpuPayload", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyProducerTransformResolverCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Producer TransformResolver", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyProducerColorIntensityResolverCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Producer ColorIntensityResolver", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyProducerShapeResolverCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Producer ShapeResolver", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DirtyProducerCueActivationCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "VLBE Dirty Producer CueActivation", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_UploadDirtySlotsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Upload Dirty Slots", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_UploadRangesCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Upload Ranges", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        /// <summary>
        /// Upload bytes is the only 64-bit counter, matching the long byte total that
        /// ReportGpuUpload accepts.
        /// </summary>
        private static readonly Unity.Profiling.ProfilerCounterValue<long> s_UploadBytesCounter = new Unity.Profiling.ProfilerCounterValue<long>(Unity.Profiling.ProfilerCategory.Render, "VLBE Upload Bytes", Unity.Profiling.ProfilerMarkerDataUnit.Bytes);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_FullUploadCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Full Upload Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_PartialUploadCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Partial Upload Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_BufferRecreateCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Buffer Recreate Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        /// <summary>
        /// This counter, the render path counter and the fallback reason counter hold enum values
        /// cast to int in PushCounters, so the Profiler graphs the numeric value rather than a
        /// name.
        /// </summary>
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_FullUploadReasonCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Reason Full Upload", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DrawSubmissionsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Draw Submissions", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_RenderPathCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Render Path", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DrawInstancedCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Draw Instanced", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DrawIndirectCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Draw Indirect", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_LegacyDrawGroupsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Legacy Draw Groups", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_IndirectDispatchCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Indirect Dispatch Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_CulledEstimateCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Culled Estimate", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_IndirectFallbackReasonCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Indirect Fallback Reason", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_RenderMaterialCountCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Material Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_RenderMeshCountCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Mesh Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_EcsBeamEntityCountCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE ECS Beam Entity Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_EnabledBeamMeshRendererCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Enabled Beam MeshRenderer Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_DuplicateVisualBeamCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Render, "VLBE Duplicate Visual Beam Count", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        /// <summary>
        /// The four stage counters are fed only by the ReportStage methods and sit in the Scripts
        /// category.
        /// </summary>
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_StageCueRequestsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "StageLight Cue Requests", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_StageDispatchRequestsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "StageLight Dispatch Requests", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_StageDispatchControllersCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "StageLight Selected Controllers", Unity.Profiling.ProfilerMarkerDataUnit.Count);
        private static readonly Unity.Profiling.ProfilerCounterValue<int> s_StageTouchedBeamsCounter = new Unity.Profiling.ProfilerCounterValue<int>(Unity.Profiling.ProfilerCategory.Scripts, "StageLight Touched Beams", Unity.Profiling.ProfilerMarkerDataUnit.Count);

        /// <summary>
        /// Summary interval in frames. Configure overwrites it and clamps it to at least 1, which
        /// keeps the modulo test in PushCounters from dividing by zero.
        /// </summary>
        private static int s_LogSummaryEveryNFrames = 300;

        /// <summary>
        /// Master switch checked first by every report. It stays false until Configure turns it on,
        /// so by default all reports are ignored and the counters are never written.
        /// </summary>
        private static bool s_Enabled;
        private static bool s_LogSummary;
        /// <summary>
        /// Starts at -1 so that the first BeginFrame, even one for frame 0, counts as a new frame
        /// and resets the snapshot.
        /// </summary>
        private static int s_CurrentFrame = -1;
        /// <summary>
        /// The single snapshot that every report method writes into. It is reset at the start of
        /// each frame and filled in piece by piece as systems report.
        /// </summary>
        private static BeamPerfFrameSnapshot s_Snapshot;

        public static bool Enabled => s_Enabled;
        /// <summary>
        /// Keeps its last values after the instrumentation is disabled, because disabled reports
        /// return before touching the snapshot and Configure does not clear it.
        /// </summary>
        public static BeamPerfFrameSnapshot LatestSnapshot => s_Snapshot;

        /// <summary>
        /// Can be called again at any time, and each call recomputes all three settings from its
        /// arguments alone.
        /// </summary>
        public static void Configure(bool enabled, bool logSummary, int summaryEveryNFrames)
        {
            // Outside the editor and development builds, both flags are forced off whatever the
            // arguments say, so a release player never updates the counters or logs summaries.
            bool isDebugLike = Application.isEditor || Debug.isDebugBuild;

            s_Enabled = enabled && isDebugLike;
            // Summary logging depends on the final enabled state, so asking for a summary while
            // instrumentation is off has no effect.
            s_LogSummary = logSummary && s_Enabled;
            // Example: an interval of 0 or a negative interval becomes 1, which logs a summary on
            // every frame when logging is on.
            s_LogSummaryEveryNFrames = Mathf.Max(1, summaryEveryNFrames);
        }

        /// <summary>
        /// Repeat calls within a frame do nothing. Each Report method reaches this, directly or
        /// through the other ReportGpuUpload overload, and only the first call that carries a new
        /// frame number clears the snapshot.
        /// </summary>
        public static void BeginFrame(int frame)
        {
            if (!s_Enabled)
            {
                return;
            }

            // Repeat calls for the current frame return here, so values reported earlier in the
            // frame are kept.
            if (s_CurrentFrame == frame)
            {
                return;
            }

            s_CurrentFrame = frame;
            // Resetting to default zeroes every count and puts each enum field at its default
            // value. A system that does not report this frame therefore shows zero rather than
            // last frame's figure.
            s_Snapshot = default;
            s_Snapshot.frame = frame;
            // Pushing right after the reset makes the Profiler show the cleared values even before
            // any report for the new frame arrives.
            PushCounters();
        }

        /// <summary>
        /// Overwrites the beam-state block of the snapshot, so if it is called more than once in a
        /// frame the last call wins. Negative inputs are clamped to 0.
        /// </summary>
        public static void ReportBeamStateCounts(
            int activeBeams,
            int visibleBeams,
            int dirtyAny,
            int dirtyTransform,
            int dirtyPhotometry,
            int dirtyConeShape,
            int dirtyAttenuationNoise,
            int dirtyGpuPayload)
        {
            if (!s_Enabled)
            {
                return;
            }

            // Passing Time.frameCount puts the report into the current frame's snapshot, and
            // clears the old snapshot first if this is the frame's first report.
            BeginFrame(Time.frameCount);

            s_Snapshot.totalBeamCount = Mathf.Max(0, activeBeams);
            // Total and active are both taken from activeBeams, so these two fields and their
            // counters always match.
            s_Snapshot.activeBeamCount = s_Snapshot.totalBeamCount;
            s_Snapshot.visibleBeamCount = Mathf.Max(0, visibleBeams);

            s_Snapshot.dirtyBeamCount = Mathf.Max(0, dirtyAny);
            // The one dirty count fills both dirtyBeamCount and dirtyAnyCount.
            s_Snapshot.dirtyAnyCount = s_Snapshot.dirtyBeamCount;
            // The percentage uses integer division and truncates: 7 dirty of 20 gives 700 / 20 =
            // 35, and 1 of 3 gives 33. The clamp caps the result at 100 when the dirty count
            // exceeds the total, for example 30 of 20 would give 150. A total of 0 yields 0
            // instead of a division by zero.
            s_Snapshot.dirtyRatioPercent = s_Snapshot.totalBeamCount > 0
                ? Mathf.Clamp((s_Snapshot.dirtyBeamCount * 100) / s_Snapshot.totalBeamCount, 0, 100)
                : 0;
            s_Snapshot.dirtyTransformCount = Mathf.Max(0, dirtyTransform);
            s_Snapshot.dirtyPhotometryCount = Mathf.Max(0, dirtyPhotometry);
            s_Snapshot.dirtyConeShapeCount = Mathf.Max(0, dirtyConeShape);
            s_Snapshot.dirtyAttenuationNoiseCount = Mathf.Max(0, dirtyAttenuationNoise);
            s_Snapshot.dirtyGpuPayloadCount = Mathf.Max(0, dirtyGpuPayload);

            PushCounters();
        }

        public static void ReportGpuUpload(int dirtySlots, int rangeCount, long uploadBytes)
        {
            // Overload for callers that only know slot, range and byte totals. It reports no full
            // uploads, no buffer recreations and reason None, and counts every range as a partial
            // upload. Example: a rangeCount of 3 is reported as 3 partial uploads, and 0 or a
            // negative count as 0.
            ReportGpuUpload(
                dirtySlots,
                rangeCount,
                uploadBytes,
                0,
                rangeCount > 0 ? rangeCount : 0,
                0,
                BeamGpuFullUploadReason.None);
        }

        /// <summary>
        /// Overwrites the whole upload block, so the last call in a frame wins. Counts below 0
        /// become 0.
        /// </summary>
        public static void ReportGpuUpload(
            int dirtySlots,
            int rangeCount,
            long uploadBytes,
            int fullUploadCount,
            int partialUploadCount,
            int bufferRecreateCount,
            BeamGpuFullUploadReason reasonFullUpload)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);

            s_Snapshot.uploadDirtySlots = Mathf.Max(0, dirtySlots);
            s_Snapshot.uploadRangeCount = Mathf.Max(0, rangeCount);
            // Mathf.Max has no long overload, so a negative byte total is clamped with a
            // conditional instead.
            s_Snapshot.uploadBytes = uploadBytes < 0L ? 0L : uploadBytes;
            s_Snapshot.fullUploadCount = Mathf.Max(0, fullUploadCount);
            s_Snapshot.partialUploadCount = Mathf.Max(0, partialUploadCount);
            s_Snapshot.bufferRecreateCount = Mathf.Max(0, bufferRecreateCount);
            // The reason is stored as given and is not checked against the full-upload count.
            s_Snapshot.reasonFullUpload = reasonFullUpload;

            PushCounters();
        }

        /// <summary>
        /// Unlike the beam-state report, each producer count keeps the largest value reported this
        /// frame. Several callers can then report on their own without a smaller later report
        /// hiding a larger earlier one. Example: reporting 5 and then 2 for the transform resolver
        /// leaves 5.
        /// </summary>
        public static void ReportStageDirtyProducers(
            int transformResolver,
            int colorIntensityResolver,
            int shapeResolver,
            int cueActivation)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.dirtyProducerTransformResolver = Mathf.Max(
                s_Snapshot.dirtyProducerTransformResolver,
                Mathf.Max(0, transformResolver));
            s_Snapshot.dirtyProducerColorIntensityResolver = Mathf.Max(
                s_Snapshot.dirtyProducerColorIntensityResolver,
                Mathf.Max(0, colorIntensityResolver));
            s_Snapshot.dirtyProducerShapeResolver = Mathf.Max(
                s_Snapshot.dirtyProducerShapeResolver,
                Mathf.Max(0, shapeResolver));
            s_Snapshot.dirtyProducerCueActivation = Mathf.Max(
                s_Snapshot.dirtyProducerCueActivation,
                Mathf.Max(0, cueActivation));
            PushCounters();
        }

        /// <summary>
        /// Both draw counts keep the per-frame maximum, and the total is their sum rather than a
        /// running tally of calls. Example: reporting (4, 0) and then (2, 3) leaves 4 instanced, 3
        /// indirect and a total of 7.
        /// </summary>
        public static void ReportDrawSubmissions(int instancedDraws, int indirectDraws)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);

            s_Snapshot.drawSubmissionsInstanced = Mathf.Max(s_Snapshot.drawSubmissionsInstanced, Mathf.Max(0, instancedDraws));
            s_Snapshot.drawSubmissionsIndirect = Mathf.Max(s_Snapshot.drawSubmissionsIndirect, Mathf.Max(0, indirectDraws));
            s_Snapshot.drawSubmissions = s_Snapshot.drawSubmissionsInstanced + s_Snapshot.drawSubmissionsIndirect;

            bool hasInstanced = s_Snapshot.drawSubmissionsInstanced > 0;
            bool hasIndirect = s_Snapshot.drawSubmissionsIndirect > 0;

            // The render path is derived from the accumulated counts, so a later report can only
            // widen it, for example from instanced to Mixed, and never narrow it within a frame.
            s_Snapshot.renderPath = hasIndirect && hasInstanced
                ? BeamRenderPathKind.Mixed
                : hasIndirect
                    ? BeamRenderPathKind.Indirect
                    : hasInstanced
                        ? BeamRenderPathKind.Instanced
                        : BeamRenderPathKind.None;

            PushCounters();
        }

        /// <summary>
        /// Keeps the largest group count reported this frame. A negative input counts as 0, so it
        /// cannot lower an earlier value.
        /// </summary>
        public static void ReportLegacyDrawGroups(int drawGroups)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.legacyDrawGroups = Mathf.Max(s_Snapshot.legacyDrawGroups, Mathf.Max(0, drawGroups));
            PushCounters();
        }

        /// <summary>
        /// The dispatch and culled counts keep the per-frame maximum, but the fallback reason is
        /// overwritten. The reason therefore reflects the last call, even when that call reported
        /// smaller counts than an earlier one.
        /// </summary>
        public static void ReportIndirectStats(int dispatchCount, int culledEstimate, BeamIndirectFallbackReason fallbackReason)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.indirectDispatchCount = Mathf.Max(s_Snapshot.indirectDispatchCount, Mathf.Max(0, dispatchCount));
            s_Snapshot.culledBeamEstimate = Mathf.Max(s_Snapshot.culledBeamEstimate, Mathf.Max(0, culledEstimate));
            s_Snapshot.indirectFallbackReason = fallbackReason;
            PushCounters();
        }

        /// <summary>
        /// Overwrites both resource counts, so the last call in a frame wins. Negatives become 0.
        /// </summary>
        public static void ReportRenderResourceCounts(int materialCount, int meshCount)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.renderMaterialCount = Mathf.Max(0, materialCount);
            s_Snapshot.renderMeshCount = Mathf.Max(0, meshCount);
            PushCounters();
        }

        /// <summary>
        /// Stores the three audit counts as given after clamping them at 0. The duplicate count is
        /// not derived from the other two here.
        /// </summary>
        public static void ReportDuplicateRendererAudit(
            int ecsBeamEntityCount,
            int enabledBeamMeshRendererCount,
            int duplicateVisualBeamCount)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.ecsBeamEntityCount = Mathf.Max(0, ecsBeamEntityCount);
            s_Snapshot.enabledBeamMeshRendererCount = Mathf.Max(0, enabledBeamMeshRendererCount);
            s_Snapshot.duplicateVisualBeamCount = Mathf.Max(0, duplicateVisualBeamCount);
            PushCounters();
        }

        /// <summary>
        /// Overwrites every legacy input count. The renderable count stored here also feeds the
        /// no-draw warning check in PrintSummary.
        /// </summary>
        public static void ReportLegacyRendererInput(
            int candidateCount,
            int visibleCandidateCount,
            int renderableCount,
            int batchKeyCount,
            int missingRenderRefCount,
            int missingMeshCount,
            int missingMaterialCount)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.legacyCandidateCount = Mathf.Max(0, candidateCount);
            s_Snapshot.legacyVisibleCandidateCount = Mathf.Max(0, visibleCandidateCount);
            s_Snapshot.legacyRenderableCount = Mathf.Max(0, renderableCount);
            s_Snapshot.legacyBatchKeyCount = Mathf.Max(0, batchKeyCount);
            s_Snapshot.legacyMissingRenderRefCount = Mathf.Max(0, missingRenderRefCount);
            s_Snapshot.legacyMissingMeshCount = Mathf.Max(0, missingMeshCount);
            s_Snapshot.legacyMissingMaterialCount = Mathf.Max(0, missingMaterialCount);
            PushCounters();
        }

        /// <summary>
        /// Overwrites every indirect prototype count. As with the legacy input, the renderable
        /// count here takes part in the no-draw warning check.
        /// </summary>
        public static void ReportIndirectPrototypeStats(
            int candidateCount,
            int renderableCount,
            int visibleCount,
            int missingRenderRefCount,
            int missingMeshCount,
            int missingMaterialCount,
            int mixedKeyCount)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.indirectPrototypeCandidateCount = Mathf.Max(0, candidateCount);
            s_Snapshot.indirectPrototypeRenderableCount = Mathf.Max(0, renderableCount);
            s_Snapshot.indirectPrototypeVisibleCount = Mathf.Max(0, visibleCount);
            s_Snapshot.indirectPrototypeMissingRenderRefCount = Mathf.Max(0, missingRenderRefCount);
            s_Snapshot.indirectPrototypeMissingMeshCount = Mathf.Max(0, missingMeshCount);
            s_Snapshot.indirectPrototypeMissingMaterialCount = Mathf.Max(0, missingMaterialCount);
            s_Snapshot.indirectPrototypeMixedKeyCount = Mathf.Max(0, mixedKeyCount);
            PushCounters();
        }

        /// <summary>
        /// Like the other stage reports below, this overwrites its field, so the last call in a
        /// frame wins.
        /// </summary>
        public static void ReportStageCueRequests(int cueRequests)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.stageCueRequests = Mathf.Max(0, cueRequests);
            PushCounters();
        }

        /// <summary>
        /// Dispatch requests and selected controllers are overwritten together from one call.
        /// </summary>
        public static void ReportStageDispatch(int dispatchRequests, int selectedControllers)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.stageDispatchRequests = Mathf.Max(0, dispatchRequests);
            s_Snapshot.stageDispatchControllers = Mathf.Max(0, selectedControllers);
            PushCounters();
        }

        public static void ReportStageTouchedBeams(int touchedBeams)
        {
            if (!s_Enabled)
            {
                return;
            }

            BeginFrame(Time.frameCount);
            s_Snapshot.stageTouchedBeams = Mathf.Max(0, touchedBeams);
            PushCounters();
        }

        /// <summary>
        /// Frame of the last logged summary. PushCounters runs after every report, and this guard
        /// stops a qualifying frame from logging more than once.
        /// </summary>
        private static int s_LastSummaryFrame = -1;

        /// <summary>
        /// Writes the current snapshot to the profiler counters and, when summary logging is on,
        /// prints the summary once on every frame that is a multiple of the summary interval.
        /// </summary>
        private static void PushCounters()
        {
            // Every counter is rewritten on every push, not only the ones the caller changed, so
            // the Profiler always matches the whole snapshot.
            s_TotalBeamsCounter.Value = s_Snapshot.totalBeamCount;
            s_ActiveBeamsCounter.Value = s_Snapshot.activeBeamCount;
            s_VisibleBeamsCounter.Value = s_Snapshot.visibleBeamCount;
            s_DirtyBeamsCounter.Value = s_Snapshot.dirtyBeamCount;
            s_DirtyRatioCounter.Value = s_Snapshot.dirtyRatioPercent;
            s_DirtyAnyCounter.Value = s_Snapshot.dirtyAnyCount;
            s_DirtyTransformCounter.Value = s_Snapshot.dirtyTransformCount;
            s_DirtyPhotometryCounter.Value = s_Snapshot.dirtyPhotometryCount;
            s_DirtyConeCounter.Value = s_Snapshot.dirtyConeShapeCount;
            s_DirtyAttenuationNoiseCounter.Value = s_Snapshot.dirtyAttenuationNoiseCount;
            s_DirtyGpuPayloadCounter.Value = s_Snapshot.dirtyGpuPayloadCount;
            s_DirtyProducerTransformResolverCounter.Value = s_Snapshot.dirtyProducerTransformResolver;
            s_DirtyProducerColorIntensityResolverCounter.Value = s_Snapshot.dirtyProducerColorIntensityResolver;
            s_DirtyProducerShapeResolverCounter.Value = s_Snapshot.dirtyProducerShapeResolver;
            s_DirtyProducerCueActivationCounter.Value = s_Snapshot.dirtyProducerCueActivation;
            s_UploadDirtySlotsCounter.Value = s_Snapshot.uploadDirtySlots;
            s_UploadRangesCounter.Value = s_Snapshot.uploadRangeCount;
            s_UploadBytesCounter.Value = s_Snapshot.uploadBytes;
            s_FullUploadCounter.Value = s_Snapshot.fullUploadCount;
            s_PartialUploadCounter.Value = s_Snapshot.partialUploadCount;
            s_BufferRecreateCounter.Value = s_Snapshot.bufferRecreateCount;
            // Enums are cast to int here, so the Profiler shows their numeric value, while the
            // summary line shows their names.
            s_FullUploadReasonCounter.Value = (int)s_Snapshot.reasonFullUpload;
            s_DrawSubmissionsCounter.Value = s_Snapshot.drawSubmissions;
            s_RenderPathCounter.Value = (int)s_Snapshot.renderPath;
            s_DrawInstancedCounter.Value = s_Snapshot.drawSubmissionsInstanced;
            s_DrawIndirectCounter.Value = s_Snapshot.drawSubmissionsIndirect;
            s_LegacyDrawGroupsCounter.Value = s_Snapshot.legacyDrawGroups;
            s_IndirectDispatchCounter.Value = s_Snapshot.indirectDispatchCount;
            s_CulledEstimateCounter.Value = s_Snapshot.culledBeamEstimate;
            s_IndirectFallbackReasonCounter.Value = (int)s_Snapshot.indirectFallbackReason;
            s_RenderMaterialCountCounter.Value = s_Snapshot.renderMaterialCount;
            s_RenderMeshCountCounter.Value = s_Snapshot.renderMeshCount;
            s_EcsBeamEntityCountCounter.Value = s_Snapshot.ecsBeamEntityCount;
            s_EnabledBeamMeshRendererCounter.Value = s_Snapshot.enabledBeamMeshRendererCount;
            s_DuplicateVisualBeamCounter.Value = s_Snapshot.duplicateVisualBeamCount;
            s_StageCueRequestsCounter.Value = s_Snapshot.stageCueRequests;
            s_StageDispatchRequestsCounter.Value = s_Snapshot.stageDispatchRequests;
            s_StageDispatchControllersCounter.Value = s_Snapshot.stageDispatchControllers;
            s_StageTouchedBeamsCounter.Value = s_Snapshot.stageTouchedBeams;

            // With the default interval of 300, the qualifying frames are 0, 300, 600 and so on.
            // Frame 0 qualifies because 0 % 300 is 0, and s_LastSummaryFrame starting at -1 lets
            // it log.
            if (s_LogSummary && s_Snapshot.frame != s_LastSummaryFrame && s_Snapshot.frame % s_LogSummaryEveryNFrames == 0)
            {
                // The frame is recorded before logging, so later pushes in the same frame skip the
                // summary.
                s_LastSummaryFrame = s_Snapshot.frame;
                PrintSummary(s_Snapshot.frame);
            }
        }

        /// <summary>
        /// Builds one line from the current snapshot and logs it. It uses a warning when beams seem
        /// to have been prepared but nothing was drawn.
        /// </summary>
        private static void PrintSummary(int frame)
        {
            // Enum fields are concatenated by name. The one dirty count appears twice: as the
            // numerator of dirtyRatio and as the first entry of the dirty breakdown.
            string line =
                "[VLBE/Perf] frame=" + frame +
                " path=" + s_Snapshot.renderPath +
                " total=" + s_Snapshot.totalBeamCount +
                " active=" + s_Snapshot.activeBeamCount +
                " visible=" + s_Snapshot.visibleBeamCount +
                " dirtyRatio=" + s_Snapshot.dirtyBeamCount + "/" + s_Snapshot.totalBeamCount +
                "(" + s_Snapshot.dirtyRatioPercent + "%)" +
                " dirty(any/xf/photo/cone/attn/gpu)=" +
                s_Snapshot.dirtyAnyCount + "/" +
                s_Snapshot.dirtyTransformCount + "/" +
                s_Snapshot.dirtyPhotometryCount + "/" +
                s_Snapshot.dirtyConeShapeCount + "/" +
                s_Snapshot.dirtyAttenuationNoiseCount + "/" +
                s_Snapshot.dirtyGpuPayloadCount +
                " dirtyProducers(transform/colorIntensity/shape/cue)=" +
                s_Snapshot.dirtyProducerTransformResolver + "/" +
                s_Snapshot.dirtyProducerColorIntensityResolver + "/" +
                s_Snapshot.dirtyProducerShapeResolver + "/" +
                s_Snapshot.dirtyProducerCueActivation +
                " upload(slots/ranges/bytes)=" +
                s_Snapshot.uploadDirtySlots + "/" +
                s_Snapshot.uploadRangeCount + "/" +
                s_Snapshot.uploadBytes +
                " uploadMode(full/partial/recreate/reason)=" +
                s_Snapshot.fullUploadCount + "/" +
                s_Snapshot.partialUploadCount + "/" +
                s_Snapshot.bufferRecreateCount + "/" +
                s_Snapshot.reasonFullUpload +
                " draw(inst/ind/total)=" +
                s_Snapshot.drawSubmissionsInstanced + "/" +
                s_Snapshot.drawSubmissionsIndirect + "/" +
                s_Snapshot.drawSubmissions +
                " legacyGroups=" + s_Snapshot.legacyDrawGroups +
                " indirectDispatch=" + s_Snapshot.indirectDispatchCount +
                " culledEst=" + s_Snapshot.culledBeamEstimate +
                " fallback=" + s_Snapshot.indirectFallbackReason +
                " resources(materials/meshes)=" +
                s_Snapshot.renderMaterialCount + "/" +
                s_Snapshot.renderMeshCount +
                " ecsBeamEntities=" + s_Snapshot.ecsBeamEntityCount +
                " authoringMeshRenderers=" + s_Snapshot.enabledBeamMeshRendererCount +
                " duplicateVisual=" + s_Snapshot.duplicateVisualBeamCount +
                " legacyInput(cand/vis/renderable/batches)=" +
                s_Snapshot.legacyCandidateCount + "/" +
                s_Snapshot.legacyVisibleCandidateCount + "/" +
                s_Snapshot.legacyRenderableCount + "/" +
                s_Snapshot.legacyBatchKeyCount +
                " legacyMissing(ref/mesh/mat)=" +
                s_Snapshot.legacyMissingRenderRefCount + "/" +
                s_Snapshot.legacyMissingMeshCount + "/" +
                s_Snapshot.legacyMissingMaterialCount +
                " indirectProto(cand/renderable/vis/mixed)=" +
                s_Snapshot.indirectPrototypeCandidateCount + "/" +
                s_Snapshot.indirectPrototypeRenderableCount + "/" +
                s_Snapshot.indirectPrototypeVisibleCount + "/" +
                s_Snapshot.indirectPrototypeMixedKeyCount +
                " indirectMissing(ref/mesh/mat)=" +
                s_Snapshot.indirectPrototypeMissingRenderRefCount + "/" +
                s_Snapshot.indirectPrototypeMissingMeshCount + "/" +
                s_Snapshot.indirectPrototypeMissingMaterialCount +
                " stage(cues/dispatch/controllers/touched)=" +
                s_Snapshot.stageCueRequests + "/" +
                s_Snapshot.stageDispatchRequests + "/" +
                s_Snapshot.stageDispatchControllers + "/" +
                s_Snapshot.stageTouchedBeams;

            // The warning needs at least one visible beam, no draw submissions, and some sign of
            // prepared work: dirty upload slots, legacy renderables or indirect prototype
            // renderables. Example: 5 visible, 0 draws and 5 upload slots warns, while 0 visible
            // beams never warns.
            bool noDraw = s_Snapshot.visibleBeamCount > 0 &&
                          s_Snapshot.drawSubmissions <= 0 &&
                          (s_Snapshot.uploadDirtySlots > 0 ||
                           s_Snapshot.legacyRenderableCount > 0 ||
                           s_Snapshot.indirectPrototypeRenderableCount > 0);

            if (noDraw)
            {
                Debug.LogWarning(line);
            }
            else
            {
                Debug.Log(line);
            }
        }
    }
}
