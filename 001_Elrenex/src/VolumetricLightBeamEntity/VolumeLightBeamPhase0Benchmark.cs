/*
 * Runs a timed performance benchmark of the volumetric beam renderer. Begin forces the indirect
 * render path and the toggle set for the chosen mode; Update then waits out a warmup and samples
 * frame rate, CPU and GPU frame times and the latest beam instrumentation snapshot every frame.
 * Finish prints a summary once the sample window has elapsed. The render-path flags, the benchmark
 * toggle state and the quality tier of matching beam materials are shared global state: their
 * earlier values are saved when applied and written back by Finish or OnDisable. Guard flags make
 * a second restore do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.XR.CoreUtils;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// One component instance owns one run at a time. All accumulators are per-instance fields that
    /// Begin resets, and m_Running gates every per-frame step.
    /// </summary>
    public sealed class VolumeLightBeamPhase0Benchmark : MonoBehaviour
    {
        [Header("Run")]
        public bool runOnStart = true;
        /// <summary>
        /// Warmup time in unscaled seconds between Begin and the start of sampling. With 0,
        /// sampling is armed on the first Update after Begin.
        /// </summary>
        [Min(0f)] public float warmupSeconds = 3f;
        /// <summary>
        /// Length of the sample window, measured from the end of warmup. Update calls Finish on the
        /// first frame at or past it, so the real window can run up to one frame longer.
        /// </summary>
        [Min(1f)] public float sampleSeconds = 20f;
        /// <summary>
        /// Interval between progress lines. The schedule restarts from the moment sampling begins.
        /// </summary>
        [Min(0.1f)] public float logEverySeconds = 2f;

        /// <summary>
        /// benchmarkMode selects which toggles ResolveToggleState switches on. It is read at Begin
        /// and printed in the start log, the progress lines and the summary.
        /// </summary>
        [Header("Benchmark Mode")]
        public VolumeLightBeamBenchmarkMode benchmarkMode;
        /// <summary>
        /// Copied into the toggle state by ResolveToggleState, which also clamps it to at least 1,
        /// because the Min attribute only limits inspector edits.
        /// </summary>
        [Min(1)] public int reducedVisibleBudgetMax = 220;
        [Min(1)] public int freezeEffectUpdateEveryNFrames = 30;

        [Header("Camera Roam")]
        public bool driveCamera = true;
        /// <summary>
        /// Camera to drive. When null, Camera.main is looked up again every frame.
        /// </summary>
        public Camera targetCamera;
        public Vector3 focusPoint = Vector3.zero;
        /// <summary>
        /// Orbit radius around focusPoint in the XZ plane.
        /// </summary>
        [Min(0.1f)] public float roamRadius = 18f;
        /// <summary>
        /// Fixed height above focusPoint.y, before the bob offset is added.
        /// </summary>
        [Min(0f)] public float roamHeight = 4f;
        [Min(0f)] public float roamAngularSpeedDeg = 20f;
        [Min(0f)] public float bobAmplitude = 1.5f;
        /// <summary>
        /// Bob cycles per second; 0.55 gives one cycle about every 1.82 seconds.
        /// </summary>
        [Min(0f)] public float bobFrequency = 0.55f;

        [Header("Output")]
        public bool printSummaryToConsole = true;
        /// <summary>
        /// When false, progress lines leave out the mode and toggle description, so
        /// DescribeActiveToggles is not called for each line.
        /// </summary>
        public bool printModeStateInProgressLog = true;
        [Header("Render Path")]
        public bool forceIndirectPathDuringBenchmark = true;
        /// <summary>
        /// Only decides whether a warning is logged when compute shaders are missing; the run
        /// continues either way.
        /// </summary>
        public bool requireComputeShaderSupport = true;

        /// <summary>
        /// True between Begin and Finish; Update returns immediately while it is false.
        /// </summary>
        private bool m_Running;
        /// <summary>
        /// Limits the XR camera warning to one log per run; Begin clears it.
        /// </summary>
        private bool m_WarnedAboutXrCameraDrive;
        /// <summary>
        /// Unscaled time at Begin, used to measure the warmup.
        /// </summary>
        private float m_RunStartTime;
        /// <summary>
        /// Negative while warming up. Afterwards it holds the unscaled time sampling started, and
        /// elapsed time in the logs and the Finish check is measured from it.
        /// </summary>
        private float m_SampleStartTime;
        /// <summary>
        /// Unscaled time at or after which the next progress line prints.
        /// </summary>
        private float m_NextLogTime;

        /// <summary>
        /// FPS accumulators fed from unscaledDeltaTime. Frames with a zero delta are not counted,
        /// and min starts at float.MaxValue so the first sample replaces it.
        /// </summary>
        private int m_SampleFrames;
        private float m_SumFps;
        private float m_MinFps;
        private float m_MaxFps;

        /// <summary>
        /// Counts frames for which FrameTimingManager returned a timing. It is the divisor for both
        /// the CPU and the GPU averages.
        /// </summary>
        private int m_GpuSamples;
        private double m_SumCpuFrameMs;
        private double m_SumGpuFrameMs;
        /// <summary>
        /// Minimums start at double.MaxValue and maximums at 0, so the first reading sets both.
        /// </summary>
        private double m_MinCpuFrameMs;
        private double m_MaxCpuFrameMs;
        private double m_MinGpuFrameMs;
        private double m_MaxGpuFrameMs;

        /// <summary>
        /// Number of distinct instrumentation snapshots folded in. It divides every beam, upload,
        /// dirty-producer, draw and path average.
        /// </summary>
        private int m_PerfSampleFrames;
        /// <summary>
        /// Frame number of the last snapshot counted, -1 before any. A snapshot that has not
        /// advanced since the previous Update is skipped.
        /// </summary>
        private int m_LastPerfFrame;
        /// <summary>
        /// Each Sum/Max pair below accumulates one per-snapshot counter. The sum is divided by
        /// m_PerfSampleFrames for the average, and the max keeps the largest single-snapshot value.
        /// Upload bytes use long, which gives the byte total more headroom than the int counters.
        /// </summary>
        private long m_SumUploadBytes;
        private long m_MaxUploadBytes;
        private int m_SumVisibleBeams;
        private int m_MaxVisibleBeams;
        private int m_SumCulledEstimate;
        private int m_MaxCulledEstimate;
        private int m_SumDirtyBeams;
        private int m_MaxDirtyBeams;
        private int m_SumUploadRanges;
        private int m_MaxUploadRanges;
        private int m_SumFullUploads;
        private int m_MaxFullUploads;
        private int m_SumPartialUploads;
        private int m_MaxPartialUploads;
        private int m_SumBufferRecreates;
        private int m_MaxBufferRecreates;
        private int m_SumDirtyProducerTransform;
        private int m_MaxDirtyProducerTransform;
        private int m_SumDirtyProducerColorIntensity;
        private int m_MaxDirtyProducerColorIntensity;
        private int m_SumDirtyProducerShape;
        private int m_MaxDirtyProducerShape;
        private int m_SumDirtyProducerCue;
        private int m_MaxDirtyProducerCue;
        private int m_SumDrawSubmissions;
        private int m_MaxDrawSubmissions;
        private int m_SumLegacyDrawGroups;
        private int m_MaxLegacyDrawGroups;
        private int m_SumIndirectDispatchCount;
        private int m_MaxIndirectDispatchCount;
        private int m_SumStageTouchedBeams;
        private int m_MaxStageTouchedBeams;
        /// <summary>
        /// Frames per render path reported by the snapshot. Each counted snapshot falls into
        /// exactly one of the four, so together they add up to m_PerfSampleFrames.
        /// </summary>
        private int m_IndirectPathFrames;
        private int m_InstancedPathFrames;
        private int m_MixedPathFrames;
        private int m_NonePathFrames;
        /// <summary>
        /// Incremented together with m_MixedPathFrames, so it always equals that count.
        /// </summary>
        private int m_SuppressionFailedFrames;
        /// <summary>
        /// Max-only resource and entity counts; no averages are kept for these.
        /// </summary>
        private int m_MaxRenderMaterialCount;
        private int m_MaxRenderMeshCount;
        private int m_MaxEcsBeamEntityCount;
        private int m_MaxEnabledBeamMeshRendererCount;
        private int m_MaxDuplicateVisualBeamCount;
        /// <summary>
        /// Tally per fallback reason value, with 14 slots. A reason outside 0..13 is not counted.
        /// Slot 0 is counted, but FormatFallbackReasonCounts starts from 1 and never prints it.
        /// </summary>
        private readonly int[] m_FallbackReasonCounts = new int[14];
        /// <summary>
        /// Set when ApplyRenderPathOverride saved the three indirect flags.
        /// RestoreRenderPathOverride writes them back only while it is true, then clears it.
        /// </summary>
        private bool m_HasIndirectOverride;
        private bool m_PrevPreferIndirect;
        private bool m_PrevSuppressLegacyWhenIndirect;
        private bool m_PrevSkipMeshSyncForIndirectCompatibility;
        /// <summary>
        /// Set by ApplyBenchmarkMode. RestoreBenchmarkMode restores the toggle state only while it
        /// is true, so a second restore does not re-apply the saved values.
        /// </summary>
        private bool m_HasBenchmarkStateOverride;
        /// <summary>
        /// Whether the benchmark runtime was active before this run. If it was not, restore calls
        /// Reset instead of re-applying m_PrevBenchmarkState.
        /// </summary>
        private bool m_PrevBenchmarkRuntimeActive;
        private BeamBenchmarkToggleState m_PrevBenchmarkState;
        /// <summary>
        /// Toggle state applied for this run. The summary prints it after the runtime state has
        /// already been restored, so it still shows what was measured.
        /// </summary>
        private BeamBenchmarkToggleState m_ActiveToggleState;
        /// <summary>
        /// One-element buffer, reused every frame for GetLatestTimings so that the call does not
        /// allocate.
        /// </summary>
        private readonly FrameTiming[] m_FrameTimings = new FrameTiming[1];
        /// <summary>
        /// Original _VLBE_QualityTier value of each material this component changed. Only the first
        /// value seen per material is recorded, so restore writes back the value from before the
        /// override.
        /// </summary>
        private readonly Dictionary<Material, float> m_PreviousMaterialQuality = new Dictionary<Material, float>(64);
        /// <summary>
        /// Property id looked up once; it is used to test, read and write the tier on materials.
        /// </summary>
        private static readonly int QualityTierId = Shader.PropertyToID("_VLBE_QualityTier");

        /// <summary>
        /// Starts a run automatically when runOnStart is set. Otherwise Begin must be called, for
        /// example from the context menu.
        /// </summary>
        private void Start()
        {
            if (runOnStart)
            {
                Begin();
            }
        }

        /// <summary>
        /// Applies the render-path and benchmark-mode overrides first, then resets every
        /// accumulator and arms the warmup. Because the overrides come before the log, the start
        /// line already reports the toggles for this mode.
        /// </summary>
        [ContextMenu("Begin Phase0 Benchmark")]
        public void Begin()
        {
            ApplyRenderPathOverride();
            ApplyBenchmarkMode();

            m_Running = true;
            m_WarnedAboutXrCameraDrive = false;
            m_RunStartTime = Time.unscaledTime;
            // Negative marks the warmup phase for Update.
            m_SampleStartTime = -1f;
            m_NextLogTime = Time.unscaledTime + logEverySeconds;

            m_SampleFrames = 0;
            m_SumFps = 0f;
            m_MinFps = float.MaxValue;
            m_MaxFps = 0f;

            m_GpuSamples = 0;
            m_SumCpuFrameMs = 0.0;
            m_SumGpuFrameMs = 0.0;
            m_MinCpuFrameMs = double.MaxValue;
            m_MaxCpuFrameMs = 0.0;
            m_MinGpuFrameMs = double.MaxValue;
            m_MaxGpuFrameMs = 0.0;

            m_PerfSampleFrames = 0;
            // -1 lets the first snapshot with a frame number of 0 or more be counted.
            m_LastPerfFrame = -1;
            m_SumUploadBytes = 0;
            m_MaxUploadBytes = 0;
            m_SumVisibleBeams = 0;
            m_MaxVisibleBeams = 0;
            m_SumCulledEstimate = 0;
            m_MaxCulledEstimate = 0;
            m_SumDirtyBeams = 0;
            m_MaxDirtyBeams = 0;
            m_SumUploadRanges = 0;
            m_MaxUploadRanges = 0;
            m_SumFullUploads = 0;
            m_MaxFullUploads = 0;
            m_SumPartialUploads = 0;
            m_MaxPartialUploads = 0;
            m_SumBufferRecreates = 0;
            m_MaxBufferRecreates = 0;
            m_SumDirtyProducerTransform = 0;
            m_MaxDirtyProducerTransform = 0;
            m_SumDirtyProducerColorIntensity = 0;
            m_MaxDirtyProducerColorIntensity = 0;
            m_SumDirtyProducerShape = 0;
            m_MaxDirtyProducerShape = 0;
            m_SumDirtyProducerCue = 0;
            m_MaxDirtyProducerCue = 0;
            m_SumDrawSubmissions = 0;
            m_MaxDrawSubmissions = 0;
            m_SumLegacyDrawGroups = 0;
            m_MaxLegacyDrawGroups = 0;
            m_SumIndirectDispatchCount = 0;
            m_MaxIndirectDispatchCount = 0;
            m_SumStageTouchedBeams = 0;
            m_MaxStageTouchedBeams = 0;
            m_IndirectPathFrames = 0;
            m_InstancedPathFrames = 0;
            m_MixedPathFrames = 0;
            m_NonePathFrames = 0;
            m_SuppressionFailedFrames = 0;
            m_MaxRenderMaterialCount = 0;
            m_MaxRenderMeshCount = 0;
            m_MaxEcsBeamEntityCount = 0;
            m_MaxEnabledBeamMeshRendererCount = 0;
            m_MaxDuplicateVisualBeamCount = 0;
            // Cleared in place because the array is readonly and reused across runs.
            for (var i = 0; i < m_FallbackReasonCounts.Length; i++) m_FallbackReasonCounts[i] = 0;

            Debug.Log($"[VLBE/Phase0] Benchmark started mode={benchmarkMode} toggles=({BeamBenchmarkRuntime.DescribeActiveToggles()})");
        }

        /// <summary>
        /// Per-frame driver. It moves the camera, handles the warmup, then samples FPS, frame
        /// timings and the beam snapshot, prints progress on schedule and calls Finish when the
        /// window is full. The camera roams during warmup too, because UpdateCameraRoam runs before
        /// the warmup check.
        /// </summary>
        private void Update()
        {
            if (!m_Running) return;

            UpdateCameraRoam();

            var now = Time.unscaledTime;
            // During warmup nothing is sampled. The frame that ends the warmup only records the
            // start time and returns, so the first sample comes from the next frame.
            if (m_SampleStartTime < 0f)
            {
                if (now - m_RunStartTime >= warmupSeconds)
                {
                    m_SampleStartTime = now;
                    m_NextLogTime = now + logEverySeconds;
                    Debug.Log("[VLBE/Phase0] Warmup done, sampling started");
                }

                return;
            }

            // The unscaled delta keeps FPS independent of Time.timeScale. Example: dt = 0.0125 s
            // gives 80 FPS. The average is the mean of per-frame FPS values, not frames divided by
            // elapsed time.
            var dt = Time.unscaledDeltaTime;
            if (dt > 0f)
            {
                var fps = 1f / dt;
                m_SampleFrames++;
                m_SumFps += fps;
                if (fps < m_MinFps) m_MinFps = fps;
                if (fps > m_MaxFps) m_MaxFps = fps;
            }

            // Capturing first lets the following read return timings for recent frames. When no
            // timing is available (a count of 0), the frame adds nothing to the CPU or GPU stats.
            FrameTimingManager.CaptureFrameTimings();
            if (FrameTimingManager.GetLatestTimings(1, m_FrameTimings) > 0)
            {
                var timing = m_FrameTimings[0];
                var cpuMs = timing.cpuFrameTime;
                var gpuMs = timing.gpuFrameTime;
                m_GpuSamples++;
                m_SumCpuFrameMs += cpuMs;
                m_SumGpuFrameMs += gpuMs;
                if (cpuMs < m_MinCpuFrameMs) m_MinCpuFrameMs = cpuMs;
                if (cpuMs > m_MaxCpuFrameMs) m_MaxCpuFrameMs = cpuMs;
                // Zero GPU times still enter the sum and the count above, but only positive times
                // move the GPU min and max.
                if (gpuMs > 0.0)
                {
                    if (gpuMs < m_MinGpuFrameMs) m_MinGpuFrameMs = gpuMs;
                    if (gpuMs > m_MaxGpuFrameMs) m_MaxGpuFrameMs = gpuMs;
                }
            }

            // The frame check counts each published snapshot once and ignores a snapshot whose
            // frame is negative.
            var perf = BeamPerfInstrumentationRuntime.LatestSnapshot;
            if (perf.frame >= 0 && perf.frame != m_LastPerfFrame)
            {
                m_LastPerfFrame = perf.frame;
                m_PerfSampleFrames++;

                m_SumUploadBytes += perf.uploadBytes;
                if (perf.uploadBytes > m_MaxUploadBytes) m_MaxUploadBytes = perf.uploadBytes;
                m_SumVisibleBeams += perf.visibleBeamCount;
                if (perf.visibleBeamCount > m_MaxVisibleBeams) m_MaxVisibleBeams = perf.visibleBeamCount;
                m_SumCulledEstimate += perf.culledBeamEstimate;
                if (perf.culledBeamEstimate > m_MaxCulledEstimate) m_MaxCulledEstimate = perf.culledBeamEstimate;
                m_SumDirtyBeams += perf.dirtyAnyCount;
                if (perf.dirtyAnyCount > m_MaxDirtyBeams) m_MaxDirtyBeams = perf.dirtyAnyCount;
                m_SumUploadRanges += perf.uploadRangeCount;
                if (perf.uploadRangeCount > m_MaxUploadRanges) m_MaxUploadRanges = perf.uploadRangeCount;
                m_SumFullUploads += perf.fullUploadCount;
                if (perf.fullUploadCount > m_MaxFullUploads) m_MaxFullUploads = perf.fullUploadCount;
                m_SumPartialUploads += perf.partialUploadCount;
                if (perf.partialUploadCount > m_MaxPartialUploads) m_MaxPartialUploads = perf.partialUploadCount;
                m_SumBufferRecreates += perf.bufferRecreateCount;
                if (perf.bufferRecreateCount > m_MaxBufferRecreates) m_MaxBufferRecreates = perf.bufferRecreateCount;

                m_SumDirtyProducerTransform += perf.dirtyProducerTransformResolver;
                if (perf.dirtyProducerTransformResolver > m_MaxDirtyProducerTransform) m_MaxDirtyProducerTransform = perf.dirtyProducerTransformResolver;
                m_SumDirtyProducerColorIntensity += perf.dirtyProducerColorIntensityResolver;
                if (perf.dirtyProducerColorIntensityResolver > m_MaxDirtyProducerColorIntensity) m_MaxDirtyProducerColorIntensity = perf.dirtyProducerColorIntensityResolver;
                m_SumDirtyProducerShape += perf.dirtyProducerShapeResolver;
                if (perf.dirtyProducerShapeResolver > m_MaxDirtyProducerShape) m_MaxDirtyProducerShape = perf.dirtyProducerShapeResolver;
                m_SumDirtyProducerCue += perf.dirtyProducerCueActivation;
                if (perf.dirtyProducerCueActivation > m_MaxDirtyProducerCue) m_MaxDirtyProducerCue = perf.dirtyProducerCueActivation;

                m_SumDrawSubmissions += perf.drawSubmissions;
                if (perf.drawSubmissions > m_MaxDrawSubmissions) m_MaxDrawSubmissions = perf.drawSubmissions;
                m_SumLegacyDrawGroups += perf.legacyDrawGroups;
                if (perf.legacyDrawGroups > m_MaxLegacyDrawGroups) m_MaxLegacyDrawGroups = perf.legacyDrawGroups;
                m_SumIndirectDispatchCount += perf.indirectDispatchCount;
                if (perf.indirectDispatchCount > m_MaxIndirectDispatchCount) m_MaxIndirectDispatchCount = perf.indirectDispatchCount;
                m_SumStageTouchedBeams += perf.stageTouchedBeams;
                if (perf.stageTouchedBeams > m_MaxStageTouchedBeams) m_MaxStageTouchedBeams = perf.stageTouchedBeams;
                if (perf.renderMaterialCount > m_MaxRenderMaterialCount) m_MaxRenderMaterialCount = perf.renderMaterialCount;
                if (perf.renderMeshCount > m_MaxRenderMeshCount) m_MaxRenderMeshCount = perf.renderMeshCount;
                if (perf.ecsBeamEntityCount > m_MaxEcsBeamEntityCount) m_MaxEcsBeamEntityCount = perf.ecsBeamEntityCount;
                if (perf.enabledBeamMeshRendererCount > m_MaxEnabledBeamMeshRendererCount) m_MaxEnabledBeamMeshRendererCount = perf.enabledBeamMeshRendererCount;
                if (perf.duplicateVisualBeamCount > m_MaxDuplicateVisualBeamCount) m_MaxDuplicateVisualBeamCount = perf.duplicateVisualBeamCount;

                // Each counted snapshot increments exactly one path counter. Mixed also counts as
                // a suppression failure.
                switch (perf.renderPath)
                {
                    case BeamRenderPathKind.Indirect:
                        m_IndirectPathFrames++;
                        break;
                    case BeamRenderPathKind.Instanced:
                        m_InstancedPathFrames++;
                        break;
                    case BeamRenderPathKind.Mixed:
                        m_MixedPathFrames++;
                        m_SuppressionFailedFrames++;
                        break;
                    default:
                        m_NonePathFrames++;
                        break;
                }

                // The enum is cast to an index, and values outside the 14 slots are dropped rather
                // than throwing.
                var reasonIndex = (int)perf.indirectFallbackReason;
                if (reasonIndex >= 0 && reasonIndex < m_FallbackReasonCounts.Length)
                {
                    m_FallbackReasonCounts[reasonIndex]++;
                }
            }

            // Progress reports the time since sampling began, not since Begin.
            if (now >= m_NextLogTime)
            {
                m_NextLogTime = now + logEverySeconds;
                PrintProgress(now - m_SampleStartTime);
            }

            // Finish clears m_Running, so later Updates return at the first check.
            if (now - m_SampleStartTime >= sampleSeconds)
            {
                Finish();
            }
        }

        /// <summary>
        /// Orbits the camera on a circle of roamRadius around focusPoint at roamAngularSpeedDeg,
        /// bobbing vertically, and aims it at focusPoint. The position comes from absolute unscaled
        /// time rather than accumulated delta, so nothing is stored, and the orbit phase follows
        /// time since startup rather than time since Begin.
        /// </summary>
        private void UpdateCameraRoam()
        {
            if (!driveCamera) return;

            var cam = targetCamera != null ? targetCamera : Camera.main;
            if (cam == null) return;

            // XR owns the tracked head pose, so tracked cameras are not moved here.
            if (IsXrTrackedCamera(cam))
            {
                if (!m_WarnedAboutXrCameraDrive)
                {
                    m_WarnedAboutXrCameraDrive = true;
                    Debug.LogWarning("[VLBE/Phase0] driveCamera is ignored for XR tracked cameras. Disable driveCamera or move the XR Origin instead.");
                }
                return;
            }

            var now = Time.unscaledTime;
            // Example: 20 deg/s at t = 9 s gives 180 degrees, which puts the camera at
            // focusPoint.x - roamRadius; at t = 0 it sits at +roamRadius on x.
            var angle = Mathf.Deg2Rad * roamAngularSpeedDeg * now;
            var p = focusPoint;
            p.x += Mathf.Cos(angle) * roamRadius;
            p.z += Mathf.Sin(angle) * roamRadius;
            // With the defaults, the height stays between 2.5 and 5.5 above focusPoint.y (4 ±
            // 1.5).
            p.y += roamHeight + Mathf.Sin(now * bobFrequency * Mathf.PI * 2f) * bobAmplitude;

            cam.transform.position = p;
            cam.transform.rotation = Quaternion.LookRotation((focusPoint - p).normalized, Vector3.up);
        }

        /// <summary>
        /// Treats a camera as tracked when its own object or any ancestor carries an XROrigin.
        /// UpdateCameraRoam leaves such cameras alone.
        /// </summary>
        private static bool IsXrTrackedCamera(Camera cam)
        {
            if (cam == null) return false;
            return cam.GetComponentInParent<XROrigin>() != null;
        }

        /// <summary>
        /// Logs running averages from the accumulators so far and changes no state. Each average
        /// falls back to 0 when its divisor is 0, and min/max FPS print 0.0 until a frame has been
        /// sampled.
        /// </summary>
        private void PrintProgress(float elapsed)
        {
            var avg = m_SampleFrames > 0 ? m_SumFps / m_SampleFrames : 0f;
            var avgCpu = m_GpuSamples > 0 ? m_SumCpuFrameMs / m_GpuSamples : 0.0;
            var avgGpu = m_GpuSamples > 0 ? m_SumGpuFrameMs / m_GpuSamples : 0.0;
            // Bytes are averaged per snapshot, then divided by 1024. Example: 2,048,000 bytes over
            // 100 snapshots gives 20.0 KB.
            var avgUploadKb = m_PerfSampleFrames > 0 ? (m_SumUploadBytes / (double)m_PerfSampleFrames) / 1024.0 : 0.0;
            var avgVisible = m_PerfSampleFrames > 0 ? (float)m_SumVisibleBeams / m_PerfSampleFrames : 0.0f;
            var avgCulled = m_PerfSampleFrames > 0 ? (float)m_SumCulledEstimate / m_PerfSampleFrames : 0.0f;
            var avgDirty = m_PerfSampleFrames > 0 ? (float)m_SumDirtyBeams / m_PerfSampleFrames : 0.0f;
            var avgRanges = m_PerfSampleFrames > 0 ? (float)m_SumUploadRanges / m_PerfSampleFrames : 0.0f;
            var avgFull = m_PerfSampleFrames > 0 ? (float)m_SumFullUploads / m_PerfSampleFrames : 0.0f;
            var avgPartial = m_PerfSampleFrames > 0 ? (float)m_SumPartialUploads / m_PerfSampleFrames : 0.0f;
            var avgRecreate = m_PerfSampleFrames > 0 ? (float)m_SumBufferRecreates / m_PerfSampleFrames : 0.0f;
            var avgTransform = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerTransform / m_PerfSampleFrames : 0.0f;
            var avgColorIntensity = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerColorIntensity / m_PerfSampleFrames : 0.0f;
            var avgShape = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerShape / m_PerfSampleFrames : 0.0f;
            var avgCue = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerCue / m_PerfSampleFrames : 0.0f;
            var avgSubmissions = m_PerfSampleFrames > 0 ? (float)m_SumDrawSubmissions / m_PerfSampleFrames : 0.0f;
            var avgLegacyGroups = m_PerfSampleFrames > 0 ? (float)m_SumLegacyDrawGroups / m_PerfSampleFrames : 0.0f;
            var avgIndirectDispatch = m_PerfSampleFrames > 0 ? (float)m_SumIndirectDispatchCount / m_PerfSampleFrames : 0.0f;
            var avgStageTouched = m_PerfSampleFrames > 0 ? (float)m_SumStageTouchedBeams / m_PerfSampleFrames : 0.0f;
            // Percent of counted snapshots per path. Multiplying by 100f first forces float math,
            // so 3 of 8 gives 37.5 rather than 0.
            var indirectRatio = m_PerfSampleFrames > 0 ? 100f * m_IndirectPathFrames / m_PerfSampleFrames : 0.0f;
            var instancedRatio = m_PerfSampleFrames > 0 ? 100f * m_InstancedPathFrames / m_PerfSampleFrames : 0.0f;
            var mixedRatio = m_PerfSampleFrames > 0 ? 100f * m_MixedPathFrames / m_PerfSampleFrames : 0.0f;
            var noneRatio = m_PerfSampleFrames > 0 ? 100f * m_NonePathFrames / m_PerfSampleFrames : 0.0f;
            var modeStateSuffix = printModeStateInProgressLog
                ? $" | mode={benchmarkMode} toggles=({BeamBenchmarkRuntime.DescribeActiveToggles()})"
                : string.Empty;

            Debug.Log(
                $"[VLBE/Phase0] t={elapsed:F1}s | FPS avg/min/max={avg:F1}/{(m_SampleFrames > 0 ? m_MinFps.ToString("F1") : "0.0")}/{(m_SampleFrames > 0 ? m_MaxFps.ToString("F1") : "0.0")} | " +
                $"CPU(ms) avg={avgCpu:F2} | GPU(ms) avg={avgGpu:F2} | " +
                $"Beam avg visible/culled/dirty={avgVisible:F1}/{avgCulled:F1}/{avgDirty:F1} | " +
                $"Upload avgKB/ranges/full/partial/recreate={avgUploadKb:F1}/{avgRanges:F1}/{avgFull:F2}/{avgPartial:F1}/{avgRecreate:F2} | " +
                $"DirtyProducer avg transform/color/shape/cue={avgTransform:F1}/{avgColorIntensity:F1}/{avgShape:F1}/{avgCue:F1} | " +
                $"Draw avg legacyGroups/dispatch={avgSubmissions:F1}/{avgLegacyGroups:F1}/{avgIndirectDispatch:F1} | StageTouched avg={avgStageTouched:F1} | " +
                $"Path(indirect/instanced/mixed/none)%={indirectRatio:F1}/{instancedRatio:F1}/{mixedRatio:F1}/{noneRatio:F1}" +
                $"{modeStateSuffix}");
        }

        /// <summary>
        /// Stops sampling and restores every override before computing the summary, so the globals
        /// are back to their saved values even when printSummaryToConsole is off.
        /// </summary>
        private void Finish()
        {
            m_Running = false;
            RestoreBenchmarkMode();
            RestoreRenderPathOverride();

            var avg = m_SampleFrames > 0 ? m_SumFps / m_SampleFrames : 0f;
            // When nothing was sampled, min and max are reported as 0 instead of their MaxValue
            // starting values.
            var min = m_SampleFrames > 0 ? m_MinFps : 0f;
            var max = m_SampleFrames > 0 ? m_MaxFps : 0f;
            var avgCpu = m_GpuSamples > 0 ? m_SumCpuFrameMs / m_GpuSamples : 0.0;
            var minCpu = m_GpuSamples > 0 ? m_MinCpuFrameMs : 0.0;
            var maxCpu = m_GpuSamples > 0 ? m_MaxCpuFrameMs : 0.0;
            var avgGpu = m_GpuSamples > 0 ? m_SumGpuFrameMs / m_GpuSamples : 0.0;
            var minGpu = m_GpuSamples > 0 ? m_MinGpuFrameMs : 0.0;
            var maxGpu = m_GpuSamples > 0 ? m_MaxGpuFrameMs : 0.0;

            var avgUploadKb = m_PerfSampleFrames > 0 ? (m_SumUploadBytes / (double)m_PerfSampleFrames) / 1024.0 : 0.0;
            var avgVisible = m_PerfSampleFrames > 0 ? (float)m_SumVisibleBeams / m_PerfSampleFrames : 0.0f;
            var avgCulled = m_PerfSampleFrames > 0 ? (float)m_SumCulledEstimate / m_PerfSampleFrames : 0.0f;
            var avgDirty = m_PerfSampleFrames > 0 ? (float)m_SumDirtyBeams / m_PerfSampleFrames : 0.0f;
            var avgRanges = m_PerfSampleFrames > 0 ? (float)m_SumUploadRanges / m_PerfSampleFrames : 0.0f;
            var avgFull = m_PerfSampleFrames > 0 ? (float)m_SumFullUploads / m_PerfSampleFrames : 0.0f;
            var avgPartial = m_PerfSampleFrames > 0 ? (float)m_SumPartialUploads / m_PerfSampleFrames : 0.0f;
            var avgRecreate = m_PerfSampleFrames > 0 ? (float)m_SumBufferRecreates / m_PerfSampleFrames : 0.0f;
            var avgTransform = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerTransform / m_PerfSampleFrames : 0.0f;
            var avgColorIntensity = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerColorIntensity / m_PerfSampleFrames : 0.0f;
            var avgShape = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerShape / m_PerfSampleFrames : 0.0f;
            var avgCue = m_PerfSampleFrames > 0 ? (float)m_SumDirtyProducerCue / m_PerfSampleFrames : 0.0f;
            var avgSubmissions = m_PerfSampleFrames > 0 ? (float)m_SumDrawSubmissions / m_PerfSampleFrames : 0.0f;
            var avgLegacyGroups = m_PerfSampleFrames > 0 ? (float)m_SumLegacyDrawGroups / m_PerfSampleFrames : 0.0f;
            var avgIndirectDispatch = m_PerfSampleFrames > 0 ? (float)m_SumIndirectDispatchCount / m_PerfSampleFrames : 0.0f;
            var avgStageTouched = m_PerfSampleFrames > 0 ? (float)m_SumStageTouchedBeams / m_PerfSampleFrames : 0.0f;
            var indirectRatio = m_PerfSampleFrames > 0 ? 100f * m_IndirectPathFrames / m_PerfSampleFrames : 0.0f;
            var instancedRatio = m_PerfSampleFrames > 0 ? 100f * m_InstancedPathFrames / m_PerfSampleFrames : 0.0f;
            var mixedRatio = m_PerfSampleFrames > 0 ? 100f * m_MixedPathFrames / m_PerfSampleFrames : 0.0f;
            var noneRatio = m_PerfSampleFrames > 0 ? 100f * m_NonePathFrames / m_PerfSampleFrames : 0.0f;

            // Returns only after the restore, so turning the summary off still undoes the
            // overrides.
            if (!printSummaryToConsole) return;

            Debug.Log(
                "[VLBE/Phase0][Summary]\n" +
                $"- Benchmark Mode: {benchmarkMode}\n" +
                $"- Active Toggles: {FormatToggleState(m_ActiveToggleState)}\n" +
                $"- Sample Seconds: {sampleSeconds:F1}\n" +
                $"- Frames: {m_SampleFrames}\n" +
                $"- FPS avg/min/max: {avg:F2} / {min:F2} / {max:F2}\n" +
                $"- CPU frame ms avg/min/max: {avgCpu:F2} / {minCpu:F2} / {maxCpu:F2}\n" +
                $"- GPU frame ms avg/min/max: {avgGpu:F2} / {minGpu:F2} / {maxGpu:F2}\n" +
                $"- Beam visible avg/max: {avgVisible:F1} / {m_MaxVisibleBeams}\n" +
                $"- Beam culled(est) avg/max: {avgCulled:F1} / {m_MaxCulledEstimate}\n" +
                $"- Beam dirty avg/max: {avgDirty:F1} / {m_MaxDirtyBeams}\n" +
                $"- Upload KB/frame avg/max: {avgUploadKb:F2} / {m_MaxUploadBytes / 1024f:F2}\n" +
                $"- Upload ranges avg/max: {avgRanges:F2} / {m_MaxUploadRanges}\n" +
                $"- Upload full avg/max: {avgFull:F2} / {m_MaxFullUploads}\n" +
                $"- Upload partial avg/max: {avgPartial:F2} / {m_MaxPartialUploads}\n" +
                $"- Buffer recreate avg/max: {avgRecreate:F2} / {m_MaxBufferRecreates}\n" +
                $"- Dirty producer transform avg/max: {avgTransform:F1} / {m_MaxDirtyProducerTransform}\n" +
                $"- Dirty producer colorIntensity avg/max: {avgColorIntensity:F1} / {m_MaxDirtyProducerColorIntensity}\n" +
                $"- Dirty producer shape avg/max: {avgShape:F1} / {m_MaxDirtyProducerShape}\n" +
                $"- Dirty producer cueActivation avg/max: {avgCue:F1} / {m_MaxDirtyProducerCue}\n" +
                $"- Draw submissions avg/max: {avgSubmissions:F2} / {m_MaxDrawSubmissions}\n" +
                $"- Legacy draw groups avg/max: {avgLegacyGroups:F2} / {m_MaxLegacyDrawGroups}\n" +
                $"- Indirect dispatch avg/max: {avgIndirectDispatch:F2} / {m_MaxIndirectDispatchCount}\n" +
                $"- Stage touched beams avg/max: {avgStageTouched:F1} / {m_MaxStageTouchedBeams}\n" +
                $"- Render resources max materials/meshes: {m_MaxRenderMaterialCount} / {m_MaxRenderMeshCount}\n" +
                $"- ECS beam entities max: {m_MaxEcsBeamEntityCount}\n" +
                $"- Authoring MeshRenderers max: {m_MaxEnabledBeamMeshRendererCount}\n" +
                $"- Duplicate visual beams max: {m_MaxDuplicateVisualBeamCount}\n" +
                $"- Render path frames indirect/instanced/mixed/none: {m_IndirectPathFrames} / {m_InstancedPathFrames} / {m_MixedPathFrames} / {m_NonePathFrames}\n" +
                $"- Render path ratio indirect/instanced/mixed/none (%): {indirectRatio:F1} / {instancedRatio:F1} / {mixedRatio:F1} / {noneRatio:F1}\n" +
                $"- Suppression failed frames (mixed): {m_SuppressionFailedFrames}\n" +
                $"- Indirect fallback reason counts: {FormatFallbackReasonCounts()}");
        }

        /// <summary>
        /// Covers runs that end before Finish, such as disabling the component or leaving play
        /// mode. Both restores are guarded, so calling them again after Finish changes nothing.
        /// </summary>
        private void OnDisable()
        {
            RestoreBenchmarkMode();
            RestoreRenderPathOverride();
        }

        /// <summary>
        /// Saves the three static indirect-render flags, then sets all of them true so the run
        /// measures the indirect path.
        /// </summary>
        private void ApplyRenderPathOverride()
        {
            if (!forceIndirectPathDuringBenchmark) return;

            m_PrevPreferIndirect = BeamGpuIndirectRenderSystem.PreferIndirectRendering;
            m_PrevSuppressLegacyWhenIndirect = BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible;
            m_PrevSkipMeshSyncForIndirectCompatibility = BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility;
            m_HasIndirectOverride = true;

            BeamGpuIndirectRenderSystem.PreferIndirectRendering = true;
            BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible = true;
            BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility = true;

            // The flags are forced even without compute shader support; this check only adds the
            // warning.
            if (requireComputeShaderSupport && !SystemInfo.supportsComputeShaders)
            {
                Debug.LogWarning("[VLBE/Phase0] Compute shaders are not supported on this device. Indirect path cannot run.");
            }
        }

        private void RestoreRenderPathOverride()
        {
            if (!m_HasIndirectOverride) return;

            BeamGpuIndirectRenderSystem.PreferIndirectRendering = m_PrevPreferIndirect;
            BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible = m_PrevSuppressLegacyWhenIndirect;
            BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility = m_PrevSkipMeshSyncForIndirectCompatibility;
            m_HasIndirectOverride = false;
        }

        /// <summary>
        /// Saves whether the benchmark runtime was active and its current state, applies the toggle
        /// state for benchmarkMode, then adjusts material quality from that same state.
        /// </summary>
        private void ApplyBenchmarkMode()
        {
            m_PrevBenchmarkRuntimeActive = BeamBenchmarkRuntime.IsActive;
            m_PrevBenchmarkState = BeamBenchmarkRuntime.CurrentState;
            m_HasBenchmarkStateOverride = true;

            m_ActiveToggleState = ResolveToggleState();
            BeamBenchmarkRuntime.ApplyToggleState(m_ActiveToggleState);

            ApplyMaterialQualityOverrideForMode(m_ActiveToggleState);
        }

        /// <summary>
        /// Material tiers are restored before the flag check because they are tracked in their own
        /// dictionary, independent of the toggle-state flag.
        /// </summary>
        private void RestoreBenchmarkMode()
        {
            RestoreMaterialQualityOverride();

            if (!m_HasBenchmarkStateOverride) return;
            // If the runtime was active before the run, its earlier state is re-applied; otherwise
            // Reset is called instead.
            if (m_PrevBenchmarkRuntimeActive)
            {
                BeamBenchmarkRuntime.ApplyToggleState(m_PrevBenchmarkState);
            }
            else
            {
                BeamBenchmarkRuntime.Reset();
            }

            m_HasBenchmarkStateOverride = false;
        }

        /// <summary>
        /// Builds the toggle state for benchmarkMode. Both numeric limits are always copied and
        /// clamped to at least 1 (0 becomes 1), and the mode switches on one or two flags. A mode
        /// with no case below leaves every flag false.
        /// </summary>
        private BeamBenchmarkToggleState ResolveToggleState()
        {
            var state = new BeamBenchmarkToggleState
            {
                reducedVisibleBudgetMax = math.max(1, reducedVisibleBudgetMax),
                freezeEffectUpdateEveryNFrames = math.max(1, freezeEffectUpdateEveryNFrames)
            };

            switch (benchmarkMode)
            {
                case VolumeLightBeamBenchmarkMode.NoBeamRender:
                    state.noBeamRender = true;
                    break;
                case VolumeLightBeamBenchmarkMode.QuestMobileShader:
                    state.questMobileShader = true;
                    break;
                case VolumeLightBeamBenchmarkMode.ReducedVisibleBudget:
                    state.reducedVisibleBudget = true;
                    break;
                case VolumeLightBeamBenchmarkMode.FreezeEffectUpdate:
                    state.freezeEffectUpdate = true;
                    break;
                case VolumeLightBeamBenchmarkMode.DisableExpensiveBeamFeatures:
                    state.disableExpensiveBeamFeatures = true;
                    break;
                case VolumeLightBeamBenchmarkMode.MobileShaderPlusReducedVisible:
                    state.questMobileShader = true;
                    state.reducedVisibleBudget = true;
                    break;
                case VolumeLightBeamBenchmarkMode.MobileShaderPlusDisableExpensiveFeatures:
                    state.questMobileShader = true;
                    state.disableExpensiveBeamFeatures = true;
                    break;
                case VolumeLightBeamBenchmarkMode.FreezeUpdatePlusMobileShader:
                    state.freezeEffectUpdate = true;
                    state.questMobileShader = true;
                    break;
                case VolumeLightBeamBenchmarkMode.DisableVlbeUpload:
                    state.disableVlbeUpload = true;
                    break;
                case VolumeLightBeamBenchmarkMode.DisableLegacyFallback:
                    state.disableLegacyFallback = true;
                    break;
                case VolumeLightBeamBenchmarkMode.DisableTransformUpdates:
                    state.disableTransformUpdates = true;
                    break;
                case VolumeLightBeamBenchmarkMode.DisableColorIntensityUpdates:
                    state.disableColorIntensityUpdates = true;
                    break;
                case VolumeLightBeamBenchmarkMode.DisableShapeUpdates:
                    state.disableShapeUpdates = true;
                    break;
            }

            return state;
        }

        /// <summary>
        /// Only the questMobileShader toggle triggers an override. Every loaded material that has
        /// _VLBE_QualityTier and whose shader name contains VolumetricLightBeamEntity gets its tier
        /// set to 2. Any earlier override is undone first, so overrides never stack.
        /// </summary>
        private void ApplyMaterialQualityOverrideForMode(in BeamBenchmarkToggleState state)
        {
            RestoreMaterialQualityOverride();

            // We keep Quest Mobile shader identity by only switching the quality tier used
            // at runtime. No shader replacement / disabling occurs here.
            if (!state.questMobileShader) return;

            // FindObjectsOfTypeAll also returns materials that nothing in the scene references, so
            // loaded but unused beam materials change too. The value is set on the material
            // itself, so every renderer sharing it is affected.
            var mats = Resources.FindObjectsOfTypeAll<Material>();
            for (var i = 0; i < mats.Length; i++)
            {
                var mat = mats[i];
                if (mat == null) continue;
                if (!mat.HasProperty(QualityTierId)) continue;
                var shader = mat.shader;
                if (shader == null) continue;
                if (shader.name.IndexOf("VolumetricLightBeamEntity", StringComparison.OrdinalIgnoreCase) < 0) continue;

                // Only the first recorded value is kept, so restore writes back the tier from
                // before the override.
                if (!m_PreviousMaterialQuality.ContainsKey(mat))
                {
                    m_PreviousMaterialQuality.Add(mat, mat.GetFloat(QualityTierId));
                }

                mat.SetFloat(QualityTierId, 2f);
            }
        }

        /// <summary>
        /// Writes each saved tier back, skipping materials destroyed since (null under Unity's
        /// check) and materials whose shader no longer has the property. It then clears the map, so
        /// a second call returns at the count check.
        /// </summary>
        private void RestoreMaterialQualityOverride()
        {
            if (m_PreviousMaterialQuality.Count == 0) return;

            foreach (var kv in m_PreviousMaterialQuality)
            {
                var mat = kv.Key;
                if (mat == null) continue;
                if (!mat.HasProperty(QualityTierId)) continue;
                mat.SetFloat(QualityTierId, kv.Value);
            }

            m_PreviousMaterialQuality.Clear();
        }

        /// <summary>
        /// Lists non-zero reason counts as Name=count, separated by commas, or "none" when there
        /// are none. Starting the loop at 1 leaves out the reason with value 0. An index with no
        /// named enum member prints as its number.
        /// </summary>
        private string FormatFallbackReasonCounts()
        {
            var sb = new StringBuilder(128);
            var any = false;
            for (var i = 1; i < m_FallbackReasonCounts.Length; i++)
            {
                var count = m_FallbackReasonCounts[i];
                if (count <= 0) continue;
                if (any) sb.Append(", ");
                sb.Append((BeamIndirectFallbackReason)i);
                sb.Append('=');
                sb.Append(count);
                any = true;
            }

            if (!any) return "none";
            return sb.ToString();
        }

        /// <summary>
        /// Renders every flag as ON or OFF plus the two limits. The limits are clamped to at least
        /// 1 again, matching what ResolveToggleState produces.
        /// </summary>
        private static string FormatToggleState(in BeamBenchmarkToggleState state)
        {
            return
                $"noBeamRender={(state.noBeamRender ? "ON" : "OFF")}, " +
                $"questMobileShader={(state.questMobileShader ? "ON" : "OFF")}, " +
                $"reducedVisibleBudget={(state.reducedVisibleBudget ? "ON" : "OFF")}, " +
                $"freezeEffectUpdate={(state.freezeEffectUpdate ? "ON" : "OFF")}, " +
                $"disableExpensiveBeamFeatures={(state.disableExpensiveBeamFeatures ? "ON" : "OFF")}, " +
                $"disableUpload={(state.disableVlbeUpload ? "ON" : "OFF")}, " +
                $"disableLegacyFallback={(state.disableLegacyFallback ? "ON" : "OFF")}, " +
                $"disableTransform={(state.disableTransformUpdates ? "ON" : "OFF")}, " +
                $"disableColorIntensity={(state.disableColorIntensityUpdates ? "ON" : "OFF")}, " +
                $"disableShape={(state.disableShapeUpdates ? "ON" : "OFF")}, " +
                $"reducedVisibleBudgetMax={math.max(1, state.reducedVisibleBudgetMax)}, " +
                $"freezeUpdateEveryNFrames={math.max(1, state.freezeEffectUpdateEveryNFrames)}";
        }
    }
}
