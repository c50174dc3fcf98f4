/*
 * Draws all active beams with one GPU-driven indirect draw call in each presentation frame. It
 * runs after the upload system and works through a chain of preconditions. It then picks a single
 * mesh, sub-mesh and material prototype for the beam entities, writes the indexed draw arguments,
 * and runs the reset kernel and then the cull kernel over every instance slot. Finally it submits
 * Graphics.DrawMeshInstancedIndirect with a runtime material. A failed precondition clears the
 * static running state and reports a reason, and that state is what IsRunning,
 * ShouldSuppressLegacyRenderer and ShouldUseGpuStageLightEffects answer from. The prototype comes
 * from a singleton component when one is valid, or from a cached result reused for a limited
 * number of frames, or else from a full scan of the beam query.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Profiling;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.XR;
using Random = Unity.Mathematics.Random;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// OnUpdate reads buffers and counts from BeamGpuUploadRuntime each frame and is ordered after
    /// BeamGpuUploadSystem. The filter lets the system exist in Default and Presentation worlds,
    /// and it is created by default only in Default worlds.
    /// </summary>
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    [UpdateAfter(typeof(BeamGpuUploadSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.Default | WorldSystemFilterFlags.Presentation, WorldSystemFilterFlags.Default)]
    public class BeamGpuIndirectRenderSystem : SystemBase
    {
        /// <summary>
        /// Loaded with Resources.Load in OnCreate, so the asset must be reachable under this
        /// Resources path. If it is missing, both kernel indices stay at -1 and every update falls
        /// back with MissingRuntimeResources.
        /// </summary>
        private const string ComputeResourcePath = "VolumetricLightBeamEntity_AnimateCull";
        /// <summary>
        /// Resolved with Shader.Find, which only finds shaders included in the build. When it
        /// returns null, no indirect material is created and every update falls back with
        /// MissingRuntimeResources.
        /// </summary>
        private const string IndirectShaderName = "Elrenex/VolumetricLightBeamEntity/URP_Indirect";
        /// <summary>
        /// The cull dispatch derives its group count from this value, so it has to agree with the
        /// thread count the cull kernel declares. For example, a capacity of 300 gives (300 + 127)
        /// / 128 = 3 groups, which is 384 threads.
        /// </summary>
        private const int CullThreadGroupSize = 128;
        /// <summary>
        /// A cached prototype whose entity count is unchanged is reused without any per-entity
        /// check while fewer than this many frames have passed since the last scan.
        /// </summary>
        private const int PrototypeFullScanIntervalFrames = 45;
        /// <summary>
        /// From the 45th to the 179th frame after a scan, reuse also requires the cached entity to
        /// still match the prototype. At 180 frames or more, TryReuseCachedPrototype refuses and a
        /// new scan runs.
        /// </summary>
        private const int PrototypeStableReuseIntervalFrames = 180;

        /// <summary>
        /// These markers wrap the whole update, the two compute dispatches and the draw submission,
        /// so they can be told apart in the profiler.
        /// </summary>
        private static readonly ProfilerMarker s_OnUpdateMarker = new ProfilerMarker("VLBE.IndirectRender.OnUpdate");
        private static readonly ProfilerMarker s_CullDispatchMarker = new ProfilerMarker("VLBE.IndirectRender.CullDispatch");
        private static readonly ProfilerMarker s_DrawSubmitMarker = new ProfilerMarker("VLBE.IndirectRender.DrawSubmit");

        /// <summary>
        /// Property IDs are hashed once and shared by the compute shader and the indirect material.
        /// The strings have to match the names the shaders declare, or the sets are silently
        /// ignored.
        /// </summary>
        private static readonly int IdInstanceData = Shader.PropertyToID("_VLBE_InstanceData");
        private static readonly int IdVisibleIndices = Shader.PropertyToID("_VLBE_VisibleIndices");
        private static readonly int IdIndirectArgs = Shader.PropertyToID("_VLBE_IndirectArgs");
        private static readonly int IdInstanceCapacity = Shader.PropertyToID("_VLBE_InstanceCapacity");
        private static readonly int IdFrustumPlanes = Shader.PropertyToID("_VLBE_FrustumPlanes");
        private static readonly int IdCameraPos = Shader.PropertyToID("_VLBE_CameraPos");
        private static readonly int IdDistanceCullSq = Shader.PropertyToID("_VLBE_DistanceCullSq");
        private static readonly int IdMaxVisibleInstances = Shader.PropertyToID("_VLBE_MaxVisibleInstances");
        private static readonly int IdFocalLenY = Shader.PropertyToID("_VLBE_FocalLenY");
        private static readonly int IdMinProjectedRadiusPx = Shader.PropertyToID("_VLBE_MinProjectedRadiusPx");
        /// <summary>
        /// These blend, depth-write and cull properties are copied from the source prototype
        /// material onto the indirect material in SyncMaterialState.
        /// </summary>
        private static readonly int IdSrcBlend = Shader.PropertyToID("_SrcBlend");
        private static readonly int IdDstBlend = Shader.PropertyToID("_DstBlend");
        private static readonly int IdZWrite = Shader.PropertyToID("_ZWrite");
        private static readonly int IdCull = Shader.PropertyToID("_Cull");
        private static readonly int IdQualityTier = Shader.PropertyToID("_VLBE_QualityTier");
        private static readonly int IdFragmentClipThreshold = Shader.PropertyToID("_VLBE_FragmentClipThreshold");
        private static readonly int IdGeometryRadiusScale = Shader.PropertyToID("_VLBE_GeometryRadiusScale");
        private static readonly int IdDesktopSoft = Shader.PropertyToID("_VLBE_DesktopSoft");
        private static readonly int IdDrawInstanceMultiplier = Shader.PropertyToID("_VLBE_DrawInstanceMultiplier");
        private static readonly int IdTime = Shader.PropertyToID("_VLBE_Time");

        /// <summary>
        /// Loaded in OnCreate. A null value here makes every update fall back with
        /// MissingRuntimeResources.
        /// </summary>
        private ComputeShader m_CullShader;
        /// <summary>
        /// Created from the indirect shader in OnCreate, owned by this system, and destroyed in
        /// OnDestroy.
        /// </summary>
        private Material m_IndirectMaterial;
        /// <summary>
        /// Matches every entity that has all five beam components. Its entity count is the key that
        /// decides whether cached prototype data may be reused.
        /// </summary>
        private EntityQuery m_PrototypeQuery;
        /// <summary>
        /// Matches entities carrying BeamRenderPrototypeState. When one holds a valid mesh and
        /// material, it overrides the per-entity scan.
        /// </summary>
        private EntityQuery m_SingletonQuery;
        /// <summary>
        /// The entity whose render reference supplied the cached prototype. TryReuseCachedPrototype
        /// checks it again after the quick-reuse window.
        /// </summary>
        private Entity m_CachedPrototypeEntity = Entity.Null;

        /// <summary>
        /// The cached prototype. A null mesh or material here means there is no usable cache, and
        /// TryReuseCachedPrototype rejects it.
        /// </summary>
        private Mesh m_CachedMesh;
        private int m_CachedSubMeshIndex;
        private Material m_CachedSourceMaterial;
        /// <summary>
        /// Size of the prototype query at the last scan. Any change in the current count
        /// invalidates reuse.
        /// </summary>
        private int m_CachedPrototypeEntityCount;
        /// <summary>
        /// Renderable and visible counts from the last scan. The skip-mesh-sync path stores 1 for
        /// both, and the singleton path stores the full entity count.
        /// </summary>
        private int m_CachedPrototypeRenderableCount;
        private int m_CachedPrototypeVisibleCount;
        /// <summary>
        /// Starts far in the past, so the elapsed frame count is always at least 180 until a scan
        /// has happened.
        /// </summary>
        private int m_LastPrototypeScanFrame = -9999;
        /// <summary>
        /// Starts at 1 to match the value OnCreate writes to the material, so no redundant set
        /// happens on the first frame.
        /// </summary>
        private int m_LastDrawInstanceMultiplier = 1;
        /// <summary>
        /// True only when the current prototype came from the singleton component. It is cleared at
        /// the start of each TryGetPrototype call.
        /// </summary>
        private bool m_UsingPrototypeSingleton = false;
        /// <summary>
        /// Starts at -1. A difference in version, mesh, material or sub-mesh against the singleton
        /// refreshes the cache and recounts the entities.
        /// </summary>
        private int m_CachedProtoVersion = -1;
        /// <summary>
        /// Holds the result of Camera.main so the lookup is repeated only when this camera is
        /// destroyed or disabled.
        /// </summary>
        private Camera m_CachedMainCamera;

        /// <summary>
        /// Diagnostic counters and ids from the latest prototype resolution, all reset at the start
        /// of TryGetPrototype. The counts feed ReportIndirectPrototypeStats and
        /// ResolvePrototypeFallbackReason. The ids are the instance IDs and sub-mesh of the first
        /// renderable entity and of the entity that broke the shared-key rule.
        /// </summary>
        private int m_LastPrototypeCandidateCount;
        private int m_LastPrototypeValidCount;
        private int m_LastPrototypeRenderableCount;
        private int m_LastPrototypeVisibleCount;
        private int m_LastPrototypeMissingRenderRefCount;
        private int m_LastPrototypeMissingMeshCount;
        private int m_LastPrototypeMissingMaterialCount;
        private int m_LastPrototypeMixedKeyCount;
        private int m_LastPrototypeCompatMeshPatchedCount;
        private int m_LastPrototypeCompatMaterialPatchedCount;
        private int m_LastPrototypeLayerMismatchCount;
        private int m_LastPrototypeFirstEntityIndex;
        private int m_LastPrototypeMismatchEntityIndex;
        private int m_LastPrototypeFirstMeshId;
        private int m_LastPrototypeFirstMaterialId;
        private int m_LastPrototypeFirstSubMesh;
        private int m_LastPrototypeMismatchMeshId;
        private int m_LastPrototypeMismatchMaterialId;
        private int m_LastPrototypeMismatchSubMesh;

        /// <summary>
        /// Both indices stay at -1 unless the compute shader loads. OnUpdate treats either one
        /// being negative as missing resources.
        /// </summary>
        private int m_ResetKernel = -1;
        private int m_CullKernel = -1;
        /// <summary>
        /// These last-written values start as NaN, which never compares equal to a real value. That
        /// way the first SyncMaterialState writes every property the source material has.
        /// </summary>
        private Color m_LastFallbackColor = new Color(float.NaN, float.NaN, float.NaN, float.NaN);
        private float m_LastSrcBlend = float.NaN;
        private float m_LastDstBlend = float.NaN;
        private float m_LastZWrite = float.NaN;
        private float m_LastCull = float.NaN;
        private float m_LastQualityTier = float.NaN;
        private float m_LastFragmentClipThreshold = float.NaN;
        private float m_LastGeometryRadiusScale = float.NaN;
        private float m_LastDesktopSoft = float.NaN;
        /// <summary>
        /// The buffers last bound to the kernels and the material, compared by reference. A
        /// reallocated or rotated buffer object is therefore rebound, while an unchanged one costs
        /// nothing.
        /// </summary>
        private ComputeBuffer m_LastBoundInstanceDataBuffer;
        private ComputeBuffer m_LastBoundVisibleIndicesBuffer;
        private ComputeBuffer m_LastBoundIndirectArgsBuffer;
        /// <summary>
        /// Preallocated arrays, so frustum extraction allocates nothing each frame. Each plane is
        /// packed as (normal.xyz, distance) for SetVectorArray.
        /// </summary>
        private readonly Plane[] m_FrustumPlanes = new Plane[6];
        private readonly Vector4[] m_FrustumPlaneVec = new Vector4[6];

        /// <summary>
        /// Previous camera pose and the smoothed motion value, used only when the adaptive budget
        /// is enabled. OnDestroy resets them.
        /// </summary>
        private bool m_HasLastCamera;
        private float3 m_LastCameraPos;
        private quaternion m_LastCameraRot;
        private float m_SmoothedMotion;
        private BeamIndirectFallbackReason m_LastFallbackReason = BeamIndirectFallbackReason.None;
        private int m_LastFallbackFrame = -1;
        private bool m_CacheThrashDiagLogged;

        /// <summary>
        /// Set true whenever an update gets past all resource and prototype checks, including
        /// frames with zero active or zero visible beams. Every fallback through
        /// SetIndirectInactive sets it false.
        /// </summary>
        public static bool IsRunning { get; private set; } = false;
        /// <summary>
        /// The Time.frameCount of the last frame that counted as drawn by the indirect path, or -1.
        /// A frame with active but no visible beams also counts as drawn here.
        /// </summary>
        private static int s_LastSubmittedIndirectDrawFrame = -1;
        /// <summary>
        /// These static toggles are read fresh every frame, so changing them at runtime takes
        /// effect on the next update.
        /// </summary>
        public static bool PreferIndirectRendering = true;
        public static bool SuppressLegacyRendererWhenPossible = true;
        /// <summary>
        /// OnCreate can force this to true. When true, TryGetPrototype takes the first entity with
        /// a mesh and material instead of scanning for a shared key.
        /// </summary>
        public static bool RuntimeSkipMeshSyncForIndirectCompatibility = false;
        /// <summary>
        /// The far cull distance is the camera far plane times max(0.05, scale), clamped to
        /// [max(10, min), max(min, max)]. For example, a far plane of 1000 gives 350, which clamps
        /// to 160, and a far plane of 200 gives 70, which stays 70.
        /// </summary>
        public static float RuntimeDistanceCullScale = 0.35f;
        public static float RuntimeDistanceCullMin = 45f;
        public static float RuntimeDistanceCullMax = 160f;
        public static float RuntimeMinProjectedRadiusPx = 1.8f;
        /// <summary>
        /// Zero or below means no cap other than the slot capacity. A positive value caps the
        /// visible budget, but never below 1.
        /// </summary>
        public static int RuntimeMaxVisibleInstances = -1;
        /// <summary>
        /// Desktop soft rendering and its forced cull-off apply only while the active beam count is
        /// at or below this. The int.MaxValue default means the count never blocks it.
        /// </summary>
        public static int RuntimeDesktopSoftBeamCountThreshold = 2147483647;
        /// <summary>
        /// The adaptive settings shrink the visible budget and the cull distance as smoothed camera
        /// motion rises. The thresholds give the movement or rotation per frame that counts as full
        /// motion.
        /// </summary>
        public static bool RuntimeAdaptiveBudgetEnabled = false;
        public static float RuntimeAdaptiveHighMotionVisibleBudgetScale = 0.70f;
        public static float RuntimeAdaptiveHighMotionDistanceScale = 0.80f;
        public static float RuntimeAdaptiveMotionLerp = 0.20f;
        public static float RuntimeAdaptivePosThreshold = 0.15f;
        public static float RuntimeAdaptiveRotThresholdDeg = 2.0f;
        public static int RuntimeAdaptiveMinVisibleInstances = 128;
        public static bool RuntimeEnableGpuStageLightEffects = true;
        public static bool RuntimeEnableGpuStageLightEffectsOnAndroidVr = true;
        /// <summary>
        /// Evaluated on every access, so it follows IsRunning and the toggles without caching.
        /// </summary>
        public static bool UseGpuStageLightEffects => ShouldUseGpuStageLightEffects();

        [Preserve]
        public BeamGpuIndirectRenderSystem()
        {
        }

        /// <summary>
        /// Returns true only when every condition holds. Because IsRunning is written in OnUpdate,
        /// callers that run before this system in a frame see the previous frame's state.
        /// </summary>
        public static bool ShouldUseGpuStageLightEffects()
        {
            if (!RuntimeEnableGpuStageLightEffects)
            {
                return false;
            }

            if (!PreferIndirectRendering)
            {
                return false;
            }

            if (!SystemInfo.supportsComputeShaders)
            {
                return false;
            }

            if (!IsRunning)
            {
                return false;
            }

            // On Android, stage light effects are turned off only when XR is enabled and the
            // Android VR toggle is off. Non-XR Android follows the other checks alone.
            if (Application.platform == RuntimePlatform.Android && XRSettings.enabled && !RuntimeEnableGpuStageLightEffectsOnAndroidVr)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same gating as the stage light check, plus a requirement that the recorded draw frame is
        /// the current frame. Callers that run earlier in a frame than this system's update
        /// therefore get false.
        /// </summary>
        public static bool ShouldSuppressLegacyRenderer()
        {
            if (!SuppressLegacyRendererWhenPossible)
            {
                return false;
            }

            if (!PreferIndirectRendering)
            {
                return false;
            }

            if (!SystemInfo.supportsComputeShaders)
            {
                return false;
            }

            if (!IsRunning)
            {
                return false;
            }

            // An exact frame match means a stale success from an earlier frame never keeps the
            // legacy renderer suppressed.
            return s_LastSubmittedIndirectDrawFrame == Time.frameCount;
        }

        [Preserve]
        protected override void OnCreate()
        {
            // This only ever sets the flag to true, so once a world is created with these
            // settings, later toggling does not clear it.
            if (PreferIndirectRendering && SuppressLegacyRendererWhenPossible)
            {
                RuntimeSkipMeshSyncForIndirectCompatibility = true;
            }

            // Player builds on Android that prefer indirect rendering also take the
            // first-valid-entity prototype path.
            if (!Application.isEditor && IsAndroidRuntime() && PreferIndirectRendering)
            {
                RuntimeSkipMeshSyncForIndirectCompatibility = true;
            }

            // Every component is read-only. The same query is used for emptiness checks, counting
            // and entity arrays in the prototype code.
            m_PrototypeQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<BeamTag>(),
                    ComponentType.ReadOnly<BeamRenderReference>(),
                    ComponentType.ReadOnly<BeamGpuPayload>(),
                    ComponentType.ReadOnly<BeamRuntimeState>(),
                    ComponentType.ReadOnly<LocalToWorld>()
                }
            });

            m_SingletonQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<BeamRenderPrototypeState>() }
            });

            // Both kernel names must exist in the compute shader. FindKernel errors on an unknown
            // name rather than returning -1.
            m_CullShader = Resources.Load<ComputeShader>(ComputeResourcePath);
            if (m_CullShader != null)
            {
                m_ResetKernel = m_CullShader.FindKernel("ResetIndirectArgs");
                m_CullKernel = m_CullShader.FindKernel("AnimateAndCull");
            }

            var shader = Shader.Find(IndirectShaderName);
            if (shader != null)
            {
                // A runtime instance, so that buffers, keywords and the copied properties can be
                // set without touching any shared asset.
                m_IndirectMaterial = new Material(shader)
                {
                    name = "VLBE_Indirect_Runtime"
                };
                m_IndirectMaterial.SetInt(IdDrawInstanceMultiplier, 1);
            }

            // The statics outlive any one system instance, so creation resets them rather than
            // inheriting state from an earlier world.
            IsRunning = false;
            s_LastSubmittedIndirectDrawFrame = -1;
            m_LastFallbackReason = BeamIndirectFallbackReason.None;
            m_CachedPrototypeEntity = Entity.Null;
        }

        [Preserve]
        protected override void OnDestroy()
        {
            // Clearing the statics here stops ShouldSuppressLegacyRenderer and the stage light
            // check from reporting a destroyed system as running.
            IsRunning = false;
            s_LastSubmittedIndirectDrawFrame = -1;
            m_HasLastCamera = false;
            m_SmoothedMotion = 0f;

            // Only the material this system created is destroyed. The compute shader came from
            // Resources and is left alone.
            if (m_IndirectMaterial != null)
            {
                Object.Destroy(m_IndirectMaterial);
                m_IndirectMaterial = null;
            }
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Called before any early return, so instrumentation sees a frame begin even when
            // rendering falls back.
            BeamPerfInstrumentationRuntime.BeginFrame(Time.frameCount);

            using (s_OnUpdateMarker.Auto())
            {
                // The checks run in a fixed order, and the first one that fails decides the
                // reported fallback reason. A benchmark or diagnostics skip, for example, hides a
                // missing-resource problem.
                if (BeamRuntimeDiagnosticsToggles.DisableVlbeRender)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.BenchmarkNoBeamRender);
                    return;
                }

                if (BeamBenchmarkRuntime.ShouldSkipBeamRender())
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.BenchmarkNoBeamRender);
                    return;
                }

                if (BeamAccumulationDebugRuntime.renderMode == BeamExperimentalRenderMode.AccumulationOnly)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.AccumulationMode);
                    return;
                }

                if (!PreferIndirectRendering)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.DisabledByConfig);
                    return;
                }

                if (!SystemInfo.supportsComputeShaders)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.ComputeUnsupported);
                    return;
                }

                if (m_CullShader == null || m_ResetKernel < 0 || m_CullKernel < 0 || m_IndirectMaterial == null)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.MissingRuntimeResources);
                    return;
                }

                // All three buffers are required. Only the buffer set from the upload runtime is
                // checked, not the counts.
                BeamGpuBuffers buffers = BeamGpuUploadRuntime.buffers;
                if (buffers == null || buffers.instanceDataBuffer == null || buffers.visibleIndicesBuffer == null || buffers.indirectArgsBuffer == null)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.MissingGpuBuffers);
                    return;
                }

                // Negative counts from the upload runtime are treated as zero.
                int activeEntityCount = math.max(0, BeamGpuUploadRuntime.activeEntityCount);
                int visibleEntityCount = math.max(0, BeamGpuUploadRuntime.visibleEntityCount);
                // With no active beams the system still counts as running, but the draw frame is
                // set to -1, so the legacy renderer is not suppressed.
                if (activeEntityCount == 0)
                {
                    IsRunning = true;
                    s_LastSubmittedIndirectDrawFrame = -1;
                    BeamPerfInstrumentationRuntime.ReportDrawSubmissions(0, 0);
                    BeamPerfInstrumentationRuntime.ReportIndirectStats(0, activeEntityCount, BeamIndirectFallbackReason.None);
                    m_LastFallbackReason = BeamIndirectFallbackReason.None;
                    return;
                }

                // With active but no visible beams, the frame is recorded as drawn even though no
                // draw call is made. That keeps legacy suppression on while there is nothing to
                // show.
                if (visibleEntityCount == 0)
                {
                    IsRunning = true;
                    s_LastSubmittedIndirectDrawFrame = Time.frameCount;
                    BeamPerfInstrumentationRuntime.ReportDrawSubmissions(0, 0);
                    BeamPerfInstrumentationRuntime.ReportIndirectStats(0, activeEntityCount, BeamIndirectFallbackReason.None);
                    m_LastFallbackReason = BeamIndirectFallbackReason.None;
                    return;
                }

                // The prototype mesh and material decide what the single indirect draw renders for
                // every instance. A failed resolution passes its specific reason to
                // SetIndirectInactive.
                if (!TryGetPrototype(out Mesh mesh, out int subMeshIndex, out Material sourceMaterial, out var prototypeFallbackReason))
                {
                    SetIndirectInactive(prototypeFallbackReason);
                    return;
                }

                // Clamped to at least 1, so the dispatch always has at least one group and the
                // shader never receives a zero capacity.
                int capacity = math.max(1, BeamGpuUploadRuntime.slotCapacity);
                // The index count, index start and base vertex of the chosen sub-mesh fill the
                // indexed indirect arguments, with the instance count and start instance written
                // as 0.
                uint indexCount = mesh.GetIndexCount(subMeshIndex);
                uint indexStart = mesh.GetIndexStart(subMeshIndex);
                uint baseVertex = mesh.GetBaseVertex(subMeshIndex);

                // The arguments buffer is rotated and written before the camera check. The compute
                // kernels bind indirectArgsBuffer, while the draw reads indirectArgsDrawBuffer.
                buffers.RotateIndirectArgsBuffer();
                buffers.SetIndirectArgs(indexCount, 0, indexStart, baseVertex, 0);

                Camera cam = ResolveMainCamera();
                if (cam == null)
                {
                    SetIndirectInactive(BeamIndirectFallbackReason.MissingCamera);
                    return;
                }

                // Frustum planes come from the resolved camera only. In XR, no separate eye
                // frustum is computed here.
                GeometryUtility.CalculateFrustumPlanes(cam, m_FrustumPlanes);
                for (int i = 0; i < 6; i++)
                {
                    var p = m_FrustumPlanes[i];
                    m_FrustumPlaneVec[i] = new Vector4(p.normal.x, p.normal.y, p.normal.z, p.distance);
                }

                float resolvedFar = math.clamp(
                    cam.farClipPlane * math.max(0.05f, RuntimeDistanceCullScale),
                    math.max(10f, RuntimeDistanceCullMin),
                    math.max(RuntimeDistanceCullMin, RuntimeDistanceCullMax));
                // Budget caps apply in order (config cap, then benchmark cap), each only able to
                // lower the value and never below 1.
                int resolvedVisible = capacity;
                if (RuntimeMaxVisibleInstances > 0)
                {
                    resolvedVisible = math.max(1, math.min(resolvedVisible, RuntimeMaxVisibleInstances));
                }

                if (BeamBenchmarkRuntime.IsActive && BeamBenchmarkRuntime.ReducedVisibleBudget)
                {
                    resolvedVisible = math.max(1, math.min(resolvedVisible, BeamBenchmarkRuntime.ReducedVisibleBudgetMax));
                }

                // Worked example: a budget of 1000, scale 0.7 and minimum 128 give an adaptive
                // value of max(128, 700) = 700. At smoothed motion 0.5 the budget becomes
                // round(lerp(1000, 700, 0.5)) = 850, and a far distance of 160 becomes 160 ×
                // lerp(1, 0.8, 0.5) = 144.
                if (RuntimeAdaptiveBudgetEnabled)
                {
                    float smoothedMotion = UpdateCameraMotionSmoothing(cam);
                    float visibleScale = math.clamp(RuntimeAdaptiveHighMotionVisibleBudgetScale, 0.1f, 1f);
                    float farScale = math.clamp(RuntimeAdaptiveHighMotionDistanceScale, 0.1f, 1f);
                    // The floor is at least 32, or RuntimeAdaptiveMinVisibleInstances if larger,
                    // but never above the current budget. For example, a budget of 20 gives a
                    // floor of 20.
                    int minVisible = math.max(1, math.min(resolvedVisible, math.max(32, RuntimeAdaptiveMinVisibleInstances)));
                    int adaptiveVisible = math.max(minVisible, (int)math.round(resolvedVisible * visibleScale));
                    resolvedVisible = math.max(1, (int)math.round(math.lerp(resolvedVisible, adaptiveVisible, smoothedMotion)));
                    resolvedFar = math.max(10f, resolvedFar * math.lerp(1f, farScale, smoothedMotion));
                }

                // The field of view is floored at 1 degree, so the tangent cannot reach zero. The
                // pixel height prefers the XR eye texture height, then the camera's pixel height,
                // then the screen height.
                float tanHalfFov = math.tan(math.radians(math.max(1f, cam.fieldOfView)) * 0.5f);
                int viewportHeight = XRSettings.enabled && XRSettings.eyeTextureHeight > 0
                    ? XRSettings.eyeTextureHeight
                    : (cam.pixelHeight > 0 ? cam.pixelHeight : Screen.height);
                // Vertical focal length in pixels, 0.5 × height / tan(fov / 2). For example, 1080
                // pixels at a 60° field of view gives 540 / 0.577 ≈ 935.
                float focalLenY = tanHalfFov > 0.00001f ? 0.5f * viewportHeight / tanHalfFov : 1f;
                int drawInstanceMultiplier = ResolveDrawInstanceMultiplier();

                // The same World elapsed time goes to the compute shader and the material, so the
                // cull pass and the drawn geometry use one time value.
                float time = (float)World.Time.ElapsedTime;

                // These uniforms are re-sent every frame, because the camera, distances and budget
                // can all change between frames.
                m_CullShader.SetInt(IdInstanceCapacity, capacity);
                m_CullShader.SetFloat(IdTime, time);
                m_CullShader.SetVectorArray(IdFrustumPlanes, m_FrustumPlaneVec);
                m_CullShader.SetVector(IdCameraPos, cam.transform.position);
                // Passed squared, together with the camera position.
                m_CullShader.SetFloat(IdDistanceCullSq, resolvedFar * resolvedFar);
                m_CullShader.SetInt(IdMaxVisibleInstances, resolvedVisible);
                m_CullShader.SetFloat(IdFocalLenY, focalLenY);
                // Negative minimum radii are clamped to 0.
                m_CullShader.SetFloat(IdMinProjectedRadiusPx, math.max(0f, RuntimeMinProjectedRadiusPx));
                m_CullShader.SetInt(IdDrawInstanceMultiplier, drawInstanceMultiplier);
                // The buffers must be bound before the dispatches below, since a rotated or
                // reallocated buffer would otherwise leave the kernels pointing at an old object.
                BindIndirectBuffers(buffers);

                using (s_CullDispatchMarker.Auto())
                {
                    // Dispatched as a single group, before the cull kernel. Both dispatches work
                    // on the indirect arguments buffer, and the reset one is issued first.
                    m_CullShader.Dispatch(m_ResetKernel, 1, 1, 1);
                    // Ceiling division: 1000 slots give (1000 + 127) / 128 = 8 groups.
                    int groups = (capacity + CullThreadGroupSize - 1) / CullThreadGroupSize;
                    m_CullShader.Dispatch(m_CullKernel, groups, 1, 1);
                }

                // Copies the source material's state before the draw, so any change to the
                // prototype material appears in the same frame.
                SyncMaterialState(sourceMaterial, activeEntityCount);
                m_IndirectMaterial.SetFloat(IdTime, time);
                if (m_LastDrawInstanceMultiplier != drawInstanceMultiplier)
                {
                    m_IndirectMaterial.SetInt(IdDrawInstanceMultiplier, drawInstanceMultiplier);
                    m_LastDrawInstanceMultiplier = drawInstanceMultiplier;
                }

                // The box is centred on the camera with an edge of max(100, 2 × far + 20). For
                // example, a far distance of 160 gives a 340-unit cube, which covers any point
                // within 170 units along each axis. Unity culls the whole draw against this box.
                float boundsSize = math.max(100f, resolvedFar * 2f + 20f);
                Bounds drawBounds = new Bounds(cam.transform.position, Vector3.one * boundsSize);

                using (s_DrawSubmitMarker.Auto())
                {
                    // Argument offset 0, no property block, shadows cast and received, layer 0,
                    // and no camera given, so every camera draws it. Light probes are blended.
                    Graphics.DrawMeshInstancedIndirect(
                        mesh,
                        subMeshIndex,
                        m_IndirectMaterial,
                        drawBounds,
                        buffers.indirectArgsDrawBuffer,
                        0,
                        null,
                        ShadowCastingMode.On,
                        true,
                        0,
                        null,
                        LightProbeUsage.BlendProbes);
                }

                // Recorded only after the submit, so ShouldSuppressLegacyRenderer becomes true for
                // this frame from here on.
                IsRunning = true;
                s_LastSubmittedIndirectDrawFrame = Time.frameCount;
                BeamPerfInstrumentationRuntime.ReportDrawSubmissions(0, 1);
                // The accepted and rejected counts are estimated on the CPU from the visible
                // budget, not read back from the GPU. For example, 1200 active beams with a budget
                // of 1000 report 200 rejected.
                int accepted = math.max(0, math.min(activeEntityCount, resolvedVisible));
                int rejected = math.max(0, activeEntityCount - accepted);
                BeamPerfInstrumentationRuntime.ReportIndirectStats(2, rejected, BeamIndirectFallbackReason.None);
                m_LastFallbackReason = BeamIndirectFallbackReason.None;
            }
        }

        /// <summary>
        /// Camera.main is looked up again only when the cached camera is destroyed or not active
        /// and enabled. A null result makes OnUpdate fall back with MissingCamera.
        /// </summary>
        private Camera ResolveMainCamera()
        {
            if (m_CachedMainCamera == null || !m_CachedMainCamera.isActiveAndEnabled)
            {
                m_CachedMainCamera = Camera.main;
            }

            return m_CachedMainCamera;
        }

        /// <summary>
        /// Motion is the larger of distance moved over the position threshold and rotation angle
        /// (2·acos|dot|, in degrees) over the rotation threshold, saturated to [0, 1]. For example,
        /// moving 0.075 with a threshold of 0.15 gives 0.5. The first call has no previous pose and
        /// reads 0. Smoothing is exponential, so sustained motion 1 with factor 0.2 gives 0.2, then
        /// 0.36.
        /// </summary>
        private float UpdateCameraMotionSmoothing(Camera cam)
        {
            float3 currentPos = cam.transform.position;
            quaternion currentRot = cam.transform.rotation;

            float motion = 0f;
            if (m_HasLastCamera)
            {
                float linearMotion = math.sqrt(math.lengthsq(currentPos - m_LastCameraPos)) / math.max(0.01f, RuntimeAdaptivePosThreshold);
                float angularMotion = math.degrees(math.acos(math.clamp(math.abs(math.dot(currentRot.value, m_LastCameraRot.value)), 0f, 1f))) * 2f / math.max(0.1f, RuntimeAdaptiveRotThresholdDeg);
                motion = math.saturate(math.max(linearMotion, angularMotion));
            }

            m_LastCameraPos = currentPos;
            m_LastCameraRot = currentRot;
            m_HasLastCamera = true;

            float lerpFactor = math.clamp(RuntimeAdaptiveMotionLerp, 0.01f, 1f);
            m_SmoothedMotion = math.lerp(m_SmoothedMotion, motion, lerpFactor);
            return math.saturate(m_SmoothedMotion);
        }

        /// <summary>
        /// Always returns 1, so both the cull shader and the material receive 1.
        /// </summary>
        private static int ResolveDrawInstanceMultiplier()
        {
            return 1;
        }

        /// <summary>
        /// The reset kernel gets only the arguments buffer. The cull kernel gets all three buffers,
        /// and the material gets the instance data and visible indices it draws from.
        /// </summary>
        private void BindIndirectBuffers(BeamGpuBuffers buffers)
        {
            if (buffers == null)
            {
                return;
            }

            if (!ReferenceEquals(m_LastBoundIndirectArgsBuffer, buffers.indirectArgsBuffer))
            {
                m_CullShader.SetBuffer(m_ResetKernel, IdIndirectArgs, buffers.indirectArgsBuffer);
                m_CullShader.SetBuffer(m_CullKernel, IdIndirectArgs, buffers.indirectArgsBuffer);
                m_LastBoundIndirectArgsBuffer = buffers.indirectArgsBuffer;
            }

            if (!ReferenceEquals(m_LastBoundInstanceDataBuffer, buffers.instanceDataBuffer))
            {
                m_CullShader.SetBuffer(m_CullKernel, IdInstanceData, buffers.instanceDataBuffer);
                m_IndirectMaterial.SetBuffer(IdInstanceData, buffers.instanceDataBuffer);
                m_LastBoundInstanceDataBuffer = buffers.instanceDataBuffer;
            }

            if (!ReferenceEquals(m_LastBoundVisibleIndicesBuffer, buffers.visibleIndicesBuffer))
            {
                m_CullShader.SetBuffer(m_CullKernel, IdVisibleIndices, buffers.visibleIndicesBuffer);
                m_IndirectMaterial.SetBuffer(IdVisibleIndices, buffers.visibleIndicesBuffer);
                m_LastBoundVisibleIndicesBuffer = buffers.visibleIndicesBuffer;
            }
        }

        /// <summary>
        /// Each property is copied only if the source material declares it, and written only when
        /// it differs from the last written value. Properties the source material lacks keep
        /// whatever the indirect material already has.
        /// </summary>
        private void SyncMaterialState(Material sourceMaterial, int activeBeamCount)
        {
            if (sourceMaterial == null)
            {
                return;
            }

            if (sourceMaterial.HasProperty("_FallbackColor"))
            {
                Color fallbackColor = sourceMaterial.GetColor("_FallbackColor");
                if (fallbackColor != m_LastFallbackColor)
                {
                    m_IndirectMaterial.SetColor("_FallbackColor", fallbackColor);
                    m_LastFallbackColor = fallbackColor;
                }
            }

            if (sourceMaterial.HasProperty(IdSrcBlend))
            {
                float value = sourceMaterial.GetFloat(IdSrcBlend);
                if (!Mathf.Approximately(value, m_LastSrcBlend))
                {
                    m_IndirectMaterial.SetFloat(IdSrcBlend, value);
                    m_LastSrcBlend = value;
                }
            }

            if (sourceMaterial.HasProperty(IdDstBlend))
            {
                float value = sourceMaterial.GetFloat(IdDstBlend);
                if (!Mathf.Approximately(value, m_LastDstBlend))
                {
                    m_IndirectMaterial.SetFloat(IdDstBlend, value);
                    m_LastDstBlend = value;
                }
            }

            if (sourceMaterial.HasProperty(IdZWrite))
            {
                float value = sourceMaterial.GetFloat(IdZWrite);
                if (!Mathf.Approximately(value, m_LastZWrite))
                {
                    m_IndirectMaterial.SetFloat(IdZWrite, value);
                    m_LastZWrite = value;
                }
            }

            // When desktop soft is active and the beam count is within the threshold, cull is
            // forced to 0, which is CullMode.Off in Unity.
            if (sourceMaterial.HasProperty(IdCull))
            {
                float value = sourceMaterial.GetFloat(IdCull);
                if (VolumeLightBeamMaterialUtils.CurrentDesktopSoft > 0.5f && activeBeamCount <= RuntimeDesktopSoftBeamCountThreshold)
                {
                    value = 0f;
                }

                if (!Mathf.Approximately(value, m_LastCull))
                {
                    m_IndirectMaterial.SetFloat(IdCull, value);
                    m_LastCull = value;
                }
            }

            if (sourceMaterial.HasProperty(IdQualityTier))
            {
                float value = sourceMaterial.GetFloat(IdQualityTier);
                if (!Mathf.Approximately(value, m_LastQualityTier))
                {
                    m_IndirectMaterial.SetFloat(IdQualityTier, value);
                    m_LastQualityTier = value;
                }
            }

            if (sourceMaterial.HasProperty(IdFragmentClipThreshold))
            {
                float value = sourceMaterial.GetFloat(IdFragmentClipThreshold);
                if (!Mathf.Approximately(value, m_LastFragmentClipThreshold))
                {
                    m_IndirectMaterial.SetFloat(IdFragmentClipThreshold, value);
                    m_LastFragmentClipThreshold = value;
                }
            }

            if (sourceMaterial.HasProperty(IdGeometryRadiusScale))
            {
                float value = sourceMaterial.GetFloat(IdGeometryRadiusScale);
                if (!Mathf.Approximately(value, m_LastGeometryRadiusScale))
                {
                    m_IndirectMaterial.SetFloat(IdGeometryRadiusScale, value);
                    m_LastGeometryRadiusScale = value;
                }
            }

            // The soft value is copied only under the same desktop-soft and count condition, and
            // is 0 otherwise. The keyword is enabled above 0.5 and disabled otherwise, and it only
            // changes when the value changes.
            if (sourceMaterial.HasProperty(IdDesktopSoft))
            {
                float value = VolumeLightBeamMaterialUtils.CurrentDesktopSoft > 0.5f && activeBeamCount <= RuntimeDesktopSoftBeamCountThreshold
                    ? sourceMaterial.GetFloat(IdDesktopSoft)
                    : 0f;
                if (!Mathf.Approximately(value, m_LastDesktopSoft))
                {
                    m_IndirectMaterial.SetFloat(IdDesktopSoft, value);
                    if (value > 0.5f)
                    {
                        m_IndirectMaterial.EnableKeyword("_VLBE_DESKTOPSOFT");
                    }
                    else
                    {
                        m_IndirectMaterial.DisableKeyword("_VLBE_DESKTOPSOFT");
                    }
                    m_LastDesktopSoft = value;
                }
            }
        }

        /// <summary>
        /// A single exit for every fallback: it marks the system not running, clears the draw frame
        /// so the legacy renderer is not suppressed, and reports the reason.
        /// </summary>
        private void SetIndirectInactive(BeamIndirectFallbackReason reason)
        {
            IsRunning = false;
            s_LastSubmittedIndirectDrawFrame = -1;
            BeamPerfInstrumentationRuntime.ReportIndirectStats(0, 0, reason);
            MaybeLogFallback(reason);
        }

        private void MaybeLogFallback(BeamIndirectFallbackReason reason)
        {
        }

        /// <summary>
        /// Resolves the prototype in stages: an empty query fails; a valid singleton wins; the
        /// cache is reused if allowed; otherwise the entities are scanned. On success, the draw
        /// uses the returned mesh, the clamped sub-mesh and the source material.
        /// </summary>
        private bool TryGetPrototype(
            out Mesh mesh,
            out int subMeshIndex,
            out Material sourceMaterial,
            out BeamIndirectFallbackReason fallbackReason)
        {
            mesh = null;
            subMeshIndex = 0;
            sourceMaterial = null;
            // InvalidPrototype is the default reason, so any exit that does not name a more
            // specific reason reports it.
            fallbackReason = BeamIndirectFallbackReason.InvalidPrototype;
            m_LastPrototypeCandidateCount = 0;
            m_LastPrototypeValidCount = 0;
            m_LastPrototypeRenderableCount = 0;
            m_LastPrototypeVisibleCount = 0;
            m_LastPrototypeMissingRenderRefCount = 0;
            m_LastPrototypeMissingMeshCount = 0;
            m_LastPrototypeMissingMaterialCount = 0;
            m_LastPrototypeMixedKeyCount = 0;
            m_LastPrototypeCompatMeshPatchedCount = 0;
            m_LastPrototypeCompatMaterialPatchedCount = 0;
            m_LastPrototypeLayerMismatchCount = 0;
            m_LastPrototypeFirstEntityIndex = -1;
            m_LastPrototypeMismatchEntityIndex = -1;
            m_LastPrototypeFirstMeshId = 0;
            m_LastPrototypeFirstMaterialId = 0;
            m_LastPrototypeFirstSubMesh = 0;
            m_LastPrototypeMismatchMeshId = 0;
            m_LastPrototypeMismatchMaterialId = 0;
            m_LastPrototypeMismatchSubMesh = 0;
            m_UsingPrototypeSingleton = false;

            // With no beam entities at all, the cache is cleared, so a later reuse attempt cannot
            // return a prototype from entities that are gone.
            if (m_PrototypeQuery.IsEmptyIgnoreFilter)
            {
                m_CachedMesh = null;
                m_CachedSubMeshIndex = 0;
                m_CachedSourceMaterial = null;
                m_CachedPrototypeEntityCount = 0;
                m_CachedPrototypeRenderableCount = 0;
                m_CachedPrototypeVisibleCount = 0;
                m_CachedPrototypeEntity = Entity.Null;
                BeamPerfInstrumentationRuntime.ReportIndirectPrototypeStats(0, 0, 0, 0, 0, 0, 0);
                fallbackReason = BeamIndirectFallbackReason.NoPrototypeEntities;
                return false;
            }

            // The singleton path checks no individual entity and counts every query entity as
            // renderable, visible and valid. The entity count is recounted only when the version,
            // mesh, material or sub-mesh changes.
            if (!m_SingletonQuery.IsEmptyIgnoreFilter)
            {
                var prototypeState = EntityManager.GetComponentObject<BeamRenderPrototypeState>(m_SingletonQuery.GetSingletonEntity());
                
                if (prototypeState != null && prototypeState.valid && prototypeState.mesh != null && prototypeState.material != null)
                {
                    if (prototypeState.version != m_CachedProtoVersion ||
                        m_CachedMesh != prototypeState.mesh ||
                        m_CachedSourceMaterial != prototypeState.material ||
                        m_CachedSubMeshIndex != prototypeState.subMeshIndex)
                    {
                        m_CachedMesh = prototypeState.mesh;
                        m_CachedSubMeshIndex = prototypeState.subMeshIndex;
                        m_CachedSourceMaterial = prototypeState.material;
                        m_CachedProtoVersion = prototypeState.version;
                        m_CachedPrototypeEntityCount = m_PrototypeQuery.CalculateEntityCount();
                        m_CachedPrototypeRenderableCount = m_CachedPrototypeEntityCount;
                        m_CachedPrototypeVisibleCount = m_CachedPrototypeEntityCount;
                        m_LastPrototypeScanFrame = Time.frameCount;
                    }

                    int entityCount = m_CachedPrototypeEntityCount;
                    m_LastPrototypeCandidateCount = entityCount;
                    m_LastPrototypeValidCount = entityCount;
                    m_LastPrototypeRenderableCount = entityCount;
                    m_LastPrototypeVisibleCount = entityCount;
                    m_UsingPrototypeSingleton = true;

                    BeamPerfInstrumentationRuntime.ReportIndirectPrototypeStats(entityCount, entityCount, entityCount, 0, 0, 0, 0);
                    mesh = m_CachedMesh;
                    subMeshIndex = m_CachedSubMeshIndex;
                    sourceMaterial = m_CachedSourceMaterial;
                    fallbackReason = BeamIndirectFallbackReason.None;
                    return true;
                }
            }

            // The current entity count is compared with the cached one. Any change forces a fresh
            // resolution.
            int candidateEntityCount = m_PrototypeQuery.CalculateEntityCount();
            if (TryReuseCachedPrototype(candidateEntityCount, Time.frameCount, out mesh, out subMeshIndex, out sourceMaterial))
            {
                fallbackReason = BeamIndirectFallbackReason.None;
                return true;
            }

            // This path picks the first entity with both a mesh and a material and checks neither
            // visibility nor agreement with other entities. Entities missing parts are counted
            // before it, and one entity missing both mesh and material raises both counters.
            if (RuntimeSkipMeshSyncForIndirectCompatibility)
            {
                using NativeArray<Entity> entities = m_PrototypeQuery.ToEntityArray(Allocator.Temp);
                m_LastPrototypeCandidateCount = entities.Length;

                for (int i = 0; i < entities.Length; i++)
                {
                    Entity entity = entities[i];
                    var renderRef = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                    if (renderRef == null || renderRef.mesh == null || renderRef.material == null)
                    {
                        m_LastPrototypeMissingRenderRefCount++;
                        if (renderRef != null && renderRef.mesh == null)
                        {
                            m_LastPrototypeMissingMeshCount++;
                        }
                        if (renderRef != null && renderRef.material == null)
                        {
                            m_LastPrototypeMissingMaterialCount++;
                        }
                        continue;
                    }

                    // The sub-mesh index is clamped into range. For example, index 3 on a mesh
                    // with 2 sub-meshes becomes 1, and -1 becomes 0.
                    int resolvedSubMesh = math.clamp(renderRef.subMeshIndex, 0, math.max(0, renderRef.mesh.subMeshCount - 1));
                    m_LastPrototypeRenderableCount++;
                    m_LastPrototypeVisibleCount++;
                    m_LastPrototypeValidCount++;
                    m_LastPrototypeCandidateCount = entities.Length;
                    m_CachedMesh = renderRef.mesh;
                    m_CachedSubMeshIndex = resolvedSubMesh;
                    m_CachedSourceMaterial = renderRef.material;
                    m_CachedPrototypeEntityCount = entities.Length;
                    // Renderable and visible are cached as 1, so later reuse reports 1 rather than
                    // a real count.
                    m_CachedPrototypeRenderableCount = 1;
                    m_CachedPrototypeVisibleCount = 1;
                    m_CachedPrototypeEntity = entity;
                    m_LastPrototypeScanFrame = Time.frameCount;
                    m_LastPrototypeFirstEntityIndex = entity.Index;
                    m_LastPrototypeFirstMeshId = renderRef.mesh.GetInstanceID();
                    m_LastPrototypeFirstMaterialId = renderRef.material.GetInstanceID();
                    m_LastPrototypeFirstSubMesh = resolvedSubMesh;
                    BeamPerfInstrumentationRuntime.ReportIndirectPrototypeStats(
                        m_LastPrototypeCandidateCount,
                        m_LastPrototypeRenderableCount,
                        m_LastPrototypeVisibleCount,
                        0,
                        0,
                        0,
                        0);

                    mesh = m_CachedMesh;
                    subMeshIndex = m_CachedSubMeshIndex;
                    sourceMaterial = m_CachedSourceMaterial;
                    fallbackReason = BeamIndirectFallbackReason.None;
                    return true;
                }

                BeamPerfInstrumentationRuntime.ReportIndirectPrototypeStats(
                    m_LastPrototypeCandidateCount,
                    m_LastPrototypeRenderableCount,
                    m_LastPrototypeVisibleCount,
                    m_LastPrototypeMissingRenderRefCount,
                    m_LastPrototypeMissingMeshCount,
                    m_LastPrototypeMissingMaterialCount,
                    0);
                // No entity had a usable reference, so the cache is cleared and the reason is
                // taken from the missing-item counters.
                m_CachedMesh = null;
                m_CachedSubMeshIndex = 0;
                m_CachedSourceMaterial = null;
                m_CachedPrototypeEntityCount = 0;
                m_CachedPrototypeRenderableCount = 0;
                m_CachedPrototypeVisibleCount = 0;
                m_CachedPrototypeEntity = Entity.Null;
                fallbackReason = ResolvePrototypeFallbackReason();
                return false;
            }

            using NativeArray<Entity> entitiesFull = m_PrototypeQuery.ToEntityArray(Allocator.Temp);
            m_LastPrototypeCandidateCount = entitiesFull.Length;
            bool hasFirstRenderable = false;
            BeamRenderKey firstRenderableKey = default;
            Entity firstRenderableEntity = Entity.Null;
            bool hasFirstVisible = false;
            BeamRenderKey firstVisibleKey = default;
            Entity firstVisibleEntity = Entity.Null;
            int firstVisibleLayer = 0;

            for (int i = 0; i < entitiesFull.Length; i++)
            {
                Entity entity = entitiesFull[i];
                var state = EntityManager.GetComponentData<BeamRuntimeState>(entity);
                var renderRef = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                if (renderRef == null)
                {
                    m_LastPrototypeMissingRenderRefCount++;
                    continue;
                }

                if (renderRef.mesh == null)
                {
                    m_LastPrototypeMissingMeshCount++;
                    continue;
                }

                if (renderRef.material == null)
                {
                    m_LastPrototypeMissingMaterialCount++;
                    continue;
                }

                m_LastPrototypeRenderableCount++;
                int resolvedSubMesh = math.clamp(renderRef.subMeshIndex, 0, math.max(0, renderRef.mesh.subMeshCount - 1));
                // The key carries the layer, but only mesh, sub-mesh and material must match. A
                // layer difference is only counted.
                var candidateKey = new BeamRenderKey(renderRef.mesh, renderRef.material, resolvedSubMesh, renderRef.layer);
                if (!hasFirstRenderable)
                {
                    hasFirstRenderable = true;
                    firstRenderableKey = candidateKey;
                    firstRenderableEntity = entity;
                    m_LastPrototypeFirstEntityIndex = entity.Index;
                    m_LastPrototypeFirstMeshId = renderRef.mesh.GetInstanceID();
                    m_LastPrototypeFirstMaterialId = renderRef.material.GetInstanceID();
                    m_LastPrototypeFirstSubMesh = resolvedSubMesh;
                }

                // Visibility uses the effect visibility component when the entity has one, and the
                // runtime state alone otherwise.
                bool isVisible = !EntityManager.HasComponent<BeamEffectVisibilityState>(entity)
                    ? BeamVisibilityUtility.ResolveFinalVisibility(in state)
                    : BeamVisibilityUtility.ResolveFinalVisibility(in state, EntityManager.GetComponentData<BeamEffectVisibilityState>(entity));

                if (!isVisible)
                {
                    continue;
                }

                m_LastPrototypeVisibleCount++;
                // The first visible entity sets the key that every later visible entity must
                // match. Invisible entities are never compared.
                if (!hasFirstVisible)
                {
                    hasFirstVisible = true;
                    firstVisibleKey = candidateKey;
                    firstVisibleEntity = entity;
                    firstVisibleLayer = renderRef.layer;
                    m_LastPrototypeValidCount++;
                    continue;
                }

                bool meshMatches = ReferenceEquals(firstVisibleKey.mesh, candidateKey.mesh);
                bool subMeshMatches = firstVisibleKey.subMeshIndex == candidateKey.subMeshIndex;
                bool materialMatches = ReferenceEquals(firstVisibleKey.material, candidateKey.material);
                // A mismatch ends the scan at once and clears the cache, returning before the
                // stats report below. For example, two visible beams with different materials
                // yield MixedPrototypeRenderKey.
                if (!meshMatches || !subMeshMatches || !materialMatches)
                {
                    m_LastPrototypeMixedKeyCount++;
                    m_LastPrototypeMismatchEntityIndex = entity.Index;
                    m_LastPrototypeMismatchMeshId = renderRef.mesh.GetInstanceID();
                    m_LastPrototypeMismatchMaterialId = renderRef.material.GetInstanceID();
                    m_LastPrototypeMismatchSubMesh = resolvedSubMesh;
                    m_CachedMesh = null;
                    m_CachedSubMeshIndex = 0;
                    m_CachedSourceMaterial = null;
                    m_CachedPrototypeEntityCount = 0;
                    m_CachedPrototypeRenderableCount = 0;
                    m_CachedPrototypeVisibleCount = 0;
                    m_CachedPrototypeEntity = Entity.Null;
                    fallbackReason = BeamIndirectFallbackReason.MixedPrototypeRenderKey;
                    return false;
                }

                if (firstVisibleLayer != renderRef.layer)
                {
                    m_LastPrototypeLayerMismatchCount++;
                }

                m_LastPrototypeValidCount++;
            }

            BeamPerfInstrumentationRuntime.ReportIndirectPrototypeStats(
                m_LastPrototypeCandidateCount,
                m_LastPrototypeRenderableCount,
                m_LastPrototypeVisibleCount,
                m_LastPrototypeMissingRenderRefCount,
                m_LastPrototypeMissingMeshCount,
                m_LastPrototypeMissingMaterialCount,
                m_LastPrototypeMixedKeyCount);

            // The first visible entity's key is preferred. If no entity is visible, the first
            // renderable one is used instead, so the draw still has a prototype.
            if (hasFirstVisible)
            {
                m_CachedMesh = firstVisibleKey.mesh;
                m_CachedSubMeshIndex = firstVisibleKey.subMeshIndex;
                m_CachedSourceMaterial = firstVisibleKey.material;
                m_CachedPrototypeEntityCount = entitiesFull.Length;
                m_CachedPrototypeRenderableCount = m_LastPrototypeRenderableCount;
                m_CachedPrototypeVisibleCount = m_LastPrototypeVisibleCount;
                m_CachedPrototypeEntity = firstVisibleEntity;
                m_LastPrototypeScanFrame = Time.frameCount;
                mesh = m_CachedMesh;
                subMeshIndex = m_CachedSubMeshIndex;
                sourceMaterial = m_CachedSourceMaterial;
                fallbackReason = BeamIndirectFallbackReason.None;
                return true;
            }

            if (hasFirstRenderable)
            {
                m_CachedMesh = firstRenderableKey.mesh;
                m_CachedSubMeshIndex = firstRenderableKey.subMeshIndex;
                m_CachedSourceMaterial = firstRenderableKey.material;
                m_CachedPrototypeEntityCount = entitiesFull.Length;
                m_CachedPrototypeRenderableCount = m_LastPrototypeRenderableCount;
                m_CachedPrototypeVisibleCount = m_LastPrototypeVisibleCount;
                m_CachedPrototypeEntity = firstRenderableEntity;
                m_LastPrototypeScanFrame = Time.frameCount;
                mesh = m_CachedMesh;
                subMeshIndex = m_CachedSubMeshIndex;
                sourceMaterial = m_CachedSourceMaterial;
                fallbackReason = BeamIndirectFallbackReason.None;
                return true;
            }

            // Reached only when no entity had a render reference, mesh and material together.
            m_CachedMesh = null;
            m_CachedSubMeshIndex = 0;
            m_CachedSourceMaterial = null;
            m_CachedPrototypeEntityCount = 0;
            m_CachedPrototypeRenderableCount = 0;
            m_CachedPrototypeVisibleCount = 0;
            m_CachedPrototypeEntity = Entity.Null;
            fallbackReason = ResolvePrototypeFallbackReason();
            return false;
        }

        /// <summary>
        /// The reason is chosen by fixed priority: no candidates, then missing render reference,
        /// then mesh, then material, then mixed keys. So when counts of several kinds are present,
        /// the earliest kind in this order is reported.
        /// </summary>
        private BeamIndirectFallbackReason ResolvePrototypeFallbackReason()
        {
            if (m_LastPrototypeCandidateCount <= 0)
            {
                return BeamIndirectFallbackReason.NoPrototypeEntities;
            }
            if (m_LastPrototypeMissingRenderRefCount > 0)
            {
                return BeamIndirectFallbackReason.MissingPrototypeRenderReference;
            }
            if (m_LastPrototypeMissingMeshCount > 0)
            {
                return BeamIndirectFallbackReason.MissingPrototypeMesh;
            }
            if (m_LastPrototypeMissingMaterialCount > 0)
            {
                return BeamIndirectFallbackReason.MissingPrototypeMaterial;
            }
            if (m_LastPrototypeMixedKeyCount > 0)
            {
                return BeamIndirectFallbackReason.MixedPrototypeRenderKey;
            }
            return BeamIndirectFallbackReason.InvalidPrototype;
        }

        /// <summary>
        /// Example with a matching count: 30 frames since the last scan reuses directly, 100 frames
        /// re-checks the cached entity, and 200 frames returns false. A null mesh or material, or a
        /// changed count, always returns false.
        /// </summary>
        private bool TryReuseCachedPrototype(int entityCount, int frame, out Mesh mesh, out int subMeshIndex, out Material sourceMaterial)
        {
            mesh = null;
            subMeshIndex = 0;
            sourceMaterial = null;

            if (m_CachedMesh == null || m_CachedSourceMaterial == null || m_CachedPrototypeEntityCount != entityCount)
            {
                return false;
            }

            int elapsed = frame - m_LastPrototypeScanFrame;
            if (elapsed < PrototypeFullScanIntervalFrames)
            {
                PopulatePrototypeStatsFromCache(entityCount);
                mesh = m_CachedMesh;
                subMeshIndex = m_CachedSubMeshIndex;
                sourceMaterial = m_CachedSourceMaterial;
                return true;
            }

            if (elapsed >= PrototypeStableReuseIntervalFrames)
            {
                return false;
            }

            // The cached entity must still exist with both components before its reference can be
            // read.
            if (m_CachedPrototypeEntity == Entity.Null ||
                !EntityManager.Exists(m_CachedPrototypeEntity) ||
                !EntityManager.HasComponent<BeamRenderReference>(m_CachedPrototypeEntity) ||
                !EntityManager.HasComponent<BeamRuntimeState>(m_CachedPrototypeEntity))
            {
                return false;
            }

            var renderRef = EntityManager.GetComponentObject<BeamRenderReference>(m_CachedPrototypeEntity);
            if (renderRef == null || renderRef.mesh == null || renderRef.material == null)
            {
                return false;
            }

            int resolvedSubMesh = math.clamp(renderRef.subMeshIndex, 0, math.max(0, renderRef.mesh.subMeshCount - 1));
            // A reference whose mesh, material or clamped sub-mesh no longer matches the cache
            // means the prototype changed, so a rescan is needed.
            if (!ReferenceEquals(renderRef.mesh, m_CachedMesh) ||
                !ReferenceEquals(renderRef.material, m_CachedSourceMaterial) ||
                resolvedSubMesh != m_CachedSubMeshIndex)
            {
                return false;
            }

            var state = EntityManager.GetComponentData<BeamRuntimeState>(m_CachedPrototypeEntity);
            bool isVisible = !EntityManager.HasComponent<BeamEffectVisibilityState>(m_CachedPrototypeEntity)
                ? BeamVisibilityUtility.ResolveFinalVisibility(in state)
                : BeamVisibilityUtility.ResolveFinalVisibility(in state, EntityManager.GetComponentData<BeamEffectVisibilityState>(m_CachedPrototypeEntity));

            // If the last scan found visible entities but the cached one is now hidden, the choice
            // may no longer be valid. When the cached visible count was 0, invisibility is what
            // the scan saw, so reuse continues.
            if (!isVisible && m_CachedPrototypeVisibleCount > 0)
            {
                return false;
            }

            PopulatePrototypeStatsFromCache(entityCount);
            mesh = m_CachedMesh;
            subMeshIndex = m_CachedSubMeshIndex;
            sourceMaterial = m_CachedSourceMaterial;
            return true;
        }

        /// <summary>
        /// Fills the diagnostics from cached counts, with the valid count taken from the visible
        /// count. Missing and mixed counts are reported as 0.
        /// </summary>
        private void PopulatePrototypeStatsFromCache(int entityCount)
        {
            m_LastPrototypeCandidateCount = entityCount;
            m_LastPrototypeValidCount = m_CachedPrototypeVisibleCount;
            m_LastPrototypeRenderableCount = m_CachedPrototypeRenderableCount;
            m_LastPrototypeVisibleCount = m_CachedPrototypeVisibleCount;
            BeamPerfInstrumentationRuntime.ReportIndirectPrototypeStats(
                m_LastPrototypeCandidateCount,
                m_LastPrototypeRenderableCount,
                m_LastPrototypeVisibleCount,
                0,
                0,
                0,
                0);
        }

        /// <summary>
        /// Checks the running platform, not the build target, so in the editor this is false unless
        /// the editor itself reports Android.
        /// </summary>
        private static bool IsAndroidRuntime()
        {
            return Application.platform == RuntimePlatform.Android;
        }

    }
}
