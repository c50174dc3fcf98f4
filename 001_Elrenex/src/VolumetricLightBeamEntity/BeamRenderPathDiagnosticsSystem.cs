/*
 * Audits, once per presentation frame, which path beam rendering took and how many renderers,
 * materials and meshes are in play. It also switches off authoring MeshRenderers that would draw
 * beams a second time when indirect rendering is the production path. OnUpdate reads the latest
 * performance snapshot, or falls back to BeamGpuIndirectRenderSystem.IsRunning when
 * instrumentation is off, and runs a one-time duplicate-renderer guard. It then allows the heavier
 * audit only on a path change, a frame interval or a large upload. That audit counts ECS beam
 * resources, scans every scene Renderer, reports counts back to instrumentation, logs one summary
 * line, asserts the indirect-only policy and stores the compared fields for the next frame.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// DisableAutoCreation means the world will not create this system by itself; it has to be
    /// added explicitly. Ordering it after BeamGpuIndirectRenderSystem lets it see that system's
    /// IsRunning state and snapshot for the current frame.
    /// </summary>
    [DisableAutoCreation]
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    [UpdateAfter(typeof(BeamGpuIndirectRenderSystem))]
    [WorldSystemFilter((WorldSystemFilterFlags)65, WorldSystemFilterFlags.Default)]
    public class BeamRenderPathDiagnosticsSystem : SystemBase
    {
        private const int DuplicateRendererGuardIntervalFrames = 15;

        /// <summary>
        /// These collections are reused across audits to avoid allocating each time, and each one
        /// is cleared at the start of the method that fills it.
        /// </summary>
        private readonly HashSet<int> m_MaterialIds = new HashSet<int>(8);
        private readonly HashSet<int> m_MeshIds = new HashSet<int>(8);
        /// <summary>
        /// Shared by CountEnabledAuthoringBeamMeshRenderers and
        /// SetEnabledAuthoringBeamMeshRenderers, each of which clears it first, so the two calls
        /// must run one after the other and never nested.
        /// </summary>
        private readonly HashSet<int> m_RendererIds = new HashSet<int>(128);
        private readonly Dictionary<string, int> m_GlobalRenderSourceCounts = new Dictionary<string, int>(64);
        private readonly HashSet<int> m_GlobalMaterialIds = new HashSet<int>(256);
        private readonly HashSet<int> m_GlobalMeshIds = new HashSet<int>(256);
        private readonly List<KeyValuePair<string, int>> m_GlobalRenderSourceScratch = new List<KeyValuePair<string, int>>(64);
        private EntityQuery m_BeamEntityQuery;
        private EntityQuery m_RenderRefQuery;
        /// <summary>
        /// Starts far in the past so that the very first frame already satisfies the logging
        /// interval.
        /// </summary>
        private int m_LastAuditFrame = -999999;
        /// <summary>
        /// Out-of-range sentinels that no real snapshot carries. HasPathChanged still relies on
        /// m_HasLastAudit for the first comparison.
        /// </summary>
        private BeamRenderPathKind m_LastRenderPath = (BeamRenderPathKind)(-1);
        private BeamIndirectFallbackReason m_LastFallbackReason = BeamIndirectFallbackReason.Count;
        private int m_LastDrawInstanced = -1;
        private int m_LastDrawIndirect = -1;
        private int m_LastLegacyGroups = -1;
        private bool m_HasLastAudit;
        /// <summary>
        /// Starts at zero, so the guard may fire on the first qualifying frame. Once
        /// m_DuplicateRendererGuardSatisfied is true, the guard never runs again.
        /// </summary>
        private int m_NextDuplicateRendererGuardFrame;
        private bool m_DuplicateRendererGuardSatisfied;

        [UnityEngine.Scripting.Preserve]
        protected override void OnCreate()
        {
            m_BeamEntityQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<BeamTag>(),
                    ComponentType.ReadOnly<BeamRuntimeState>()
                }
            });

            m_RenderRefQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<BeamTag>(),
                    ComponentType.ReadOnly<BeamRenderReference>(),
                    ComponentType.ReadOnly<BeamRuntimeState>()
                }
            });
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnUpdate()
        {
            int frame = Time.frameCount;
            bool instrumentationEnabled = BeamPerfInstrumentationRuntime.Enabled;
            // When instrumentation is off, the snapshot stays default, so every count read from it
            // later is zero.
            BeamPerfFrameSnapshot snapshot = instrumentationEnabled
                ? BeamPerfInstrumentationRuntime.LatestSnapshot
                : default;

            int logEvery = Mathf.Max(1, BeamRuntimeDiagnosticsToggles.RenderPathAuditLogEveryNFrames);
            // Without instrumentation there are no snapshot fields to compare, so only the first
            // audit counts as a path change.
            bool pathChanged = instrumentationEnabled ? HasPathChanged(in snapshot) : !m_HasLastAudit;
            bool interval = frame - m_LastAuditFrame >= logEvery;
            // Treats any full upload, or more than 32 upload ranges (for example 33 partial
            // ranges), as worth an immediate audit.
            bool fullUpload = instrumentationEnabled &&
                              (snapshot.fullUploadCount > 0 || snapshot.uploadRangeCount > 32);
            bool indirectFrameActive = instrumentationEnabled
                ? snapshot.drawSubmissionsIndirect > 0
                : BeamGpuIndirectRenderSystem.IsRunning;

            // The guard runs even when audit logging is off, so duplicate renderers are disabled
            // whether or not anything is logged. Forcing pathChanged makes the next audit record
            // the new renderer state at once.
            if (ShouldRunDuplicateRendererGuard(frame, indirectFrameActive))
            {
                int disabledDuplicateRenderersForGuard = SetEnabledAuthoringBeamMeshRenderers(false);
                m_DuplicateRendererGuardSatisfied = true;
                if (disabledDuplicateRenderersForGuard > 0)
                {
                    pathChanged = true;
                }
            }

            // With neither instrumentation nor logs enabled there is nothing to report, so the
            // costly scans below are skipped.
            if (!instrumentationEnabled && !BeamRuntimeDiagnosticsToggles.EnableRenderPathAuditLogs)
            {
                return;
            }

            // Throttle: audit only on a change, when logEvery frames have passed (at least 1), or
            // after a heavy upload.
            if (!pathChanged && !interval && !fullUpload)
            {
                return;
            }

            // Completes pending jobs before the main thread reads component data through queries
            // and EntityManager.
            Dependency.Complete();
            AuditRenderResources(out var ecsBeamEntityCount, out var materialCount, out var meshCount);
            AuditGlobalRenderSources(
                out var globalRendererCount,
                out var globalMaterialCount,
                out var globalMeshCount,
                out var topRenderSources);
            int enabledAuthoringMeshRenderers = CountEnabledAuthoringBeamMeshRenderers();
            // Enabled authoring renderers count as duplicates only while indirect is both intended
            // and actually submitting this frame; otherwise they are the legitimate path and the
            // count is 0.
            int duplicateVisualBeamCount = IsProductionIndirectIntent() && indirectFrameActive
                ? enabledAuthoringMeshRenderers
                : 0;
            int disabledDuplicateRenderers = 0;
            if (duplicateVisualBeamCount > 0 &&
                BeamRuntimeDiagnosticsToggles.DisableDuplicateAuthoringMeshRenderersWhenIndirect)
            {
                disabledDuplicateRenderers = SetEnabledAuthoringBeamMeshRenderers(false);
                if (disabledDuplicateRenderers > 0)
                {
                    // Recounts after disabling so that the report and log show what is still
                    // enabled, normally 0.
                    enabledAuthoringMeshRenderers = CountEnabledAuthoringBeamMeshRenderers();
                    duplicateVisualBeamCount = IsProductionIndirectIntent() && indirectFrameActive
                        ? enabledAuthoringMeshRenderers
                        : 0;
                }
            }

            if (instrumentationEnabled)
            {
                BeamPerfInstrumentationRuntime.ReportRenderResourceCounts(materialCount, meshCount);
                BeamPerfInstrumentationRuntime.ReportDuplicateRendererAudit(
                    ecsBeamEntityCount,
                    enabledAuthoringMeshRenderers,
                    duplicateVisualBeamCount);
                // Re-reads the snapshot so that the log and the assert below see the counts that
                // were just reported.
                snapshot = BeamPerfInstrumentationRuntime.LatestSnapshot;
            }

            if (BeamRuntimeDiagnosticsToggles.EnableRenderPathAuditLogs)
            {
                LogRenderPathAudit(
                    in snapshot,
                    instrumentationEnabled,
                    ecsBeamEntityCount,
                    materialCount,
                    meshCount,
                    enabledAuthoringMeshRenderers,
                    duplicateVisualBeamCount,
                    disabledDuplicateRenderers,
                    globalRendererCount,
                    globalMaterialCount,
                    globalMeshCount,
                    topRenderSources);
            }

            if (instrumentationEnabled)
            {
                AssertProductionRenderPath(in snapshot);
            }

            // Records the audit even when instrumentation is off. In that case m_HasLastAudit
            // becoming true means later audits come only from the interval.
            RememberAudit(in snapshot, frame);
        }

        /// <summary>
        /// True only once, on a frame at or after the guard frame where indirect draws are active,
        /// production indirect is intended and the disable-duplicates toggle is on.
        /// </summary>
        private bool ShouldRunDuplicateRendererGuard(int frame, bool indirectActive)
        {
            return !m_DuplicateRendererGuardSatisfied &&
                   frame >= m_NextDuplicateRendererGuardFrame &&
                   indirectActive &&
                   IsProductionIndirectIntent() &&
                   BeamRuntimeDiagnosticsToggles.DisableDuplicateAuthoringMeshRenderersWhenIndirect;
        }

        /// <summary>
        /// Compares the five fields that define the render path. Any difference, such as indirect
        /// draw submissions going from 1 to 0, counts as a change.
        /// </summary>
        private bool HasPathChanged(in BeamPerfFrameSnapshot snapshot)
        {
            if (!m_HasLastAudit)
            {
                return true;
            }

            return snapshot.renderPath != m_LastRenderPath ||
                   snapshot.indirectFallbackReason != m_LastFallbackReason ||
                   snapshot.drawSubmissionsInstanced != m_LastDrawInstanced ||
                   snapshot.drawSubmissionsIndirect != m_LastDrawIndirect ||
                   snapshot.legacyDrawGroups != m_LastLegacyGroups;
        }

        private void RememberAudit(in BeamPerfFrameSnapshot snapshot, int frame)
        {
            m_HasLastAudit = true;
            m_LastAuditFrame = frame;
            m_LastRenderPath = snapshot.renderPath;
            m_LastFallbackReason = snapshot.indirectFallbackReason;
            m_LastDrawInstanced = snapshot.drawSubmissionsInstanced;
            m_LastDrawIndirect = snapshot.drawSubmissionsIndirect;
            m_LastLegacyGroups = snapshot.legacyDrawGroups;
        }

        /// <summary>
        /// The entity count covers every beam with runtime state, while the distinct material and
        /// mesh counts come only from entities that also hold a BeamRenderReference. For example,
        /// 10 beams sharing one mesh and two materials give 10/2/1.
        /// </summary>
        private void AuditRenderResources(out int ecsBeamEntityCount, out int materialCount, out int meshCount)
        {
            ecsBeamEntityCount = m_BeamEntityQuery.IsEmptyIgnoreFilter ? 0 : m_BeamEntityQuery.CalculateEntityCount();
            m_MaterialIds.Clear();
            m_MeshIds.Clear();

            if (m_RenderRefQuery.IsEmptyIgnoreFilter)
            {
                materialCount = 0;
                meshCount = 0;
                return;
            }

            using (var entities = m_RenderRefQuery.ToEntityArray(Allocator.Temp))
            {
                for (int i = 0; i < entities.Length; i++)
                {
                    var entity = entities[i];
                    // BeamRenderReference is a managed component object, hence GetComponentObject
                    // and the null check.
                    var renderRef = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                    if (renderRef == null)
                    {
                        continue;
                    }

                    if (renderRef.material != null)
                    {
                        m_MaterialIds.Add(renderRef.material.GetInstanceID());
                    }

                    if (renderRef.mesh != null)
                    {
                        m_MeshIds.Add(renderRef.mesh.GetInstanceID());
                    }
                }

                materialCount = m_MaterialIds.Count;
                meshCount = m_MeshIds.Count;
            }
        }

        /// <summary>
        /// FindObjectsOfType(true) also returns inactive authorings, but only renderers that are
        /// enabled and active in the hierarchy are counted. Deduplication by instance ID matters
        /// when authorings are nested: a renderer under authorings A and B appears in both child
        /// lists but is counted once.
        /// </summary>
        private int CountEnabledAuthoringBeamMeshRenderers()
        {
            int count = 0;
            m_RendererIds.Clear();
            var authorings = UnityEngine.Object.FindObjectsOfType<VolumeLightBeamAuthoring>(true);
            for (int i = 0; i < authorings.Length; i++)
            {
                var authoring = authorings[i];
                if (authoring == null)
                {
                    continue;
                }

                var renderers = authoring.GetComponentsInChildren<MeshRenderer>(true);
                for (int j = 0; j < renderers.Length; j++)
                {
                    var renderer = renderers[j];
                    if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy ||
                        !IsAuthoringBeamRenderer(authoring, renderer))
                    {
                        continue;
                    }

                    if (m_RendererIds.Add(renderer.GetInstanceID()))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns how many renderers actually changed state. Unlike the counting method, it does
        /// not filter on renderer.enabled, because that is the value being set; renderers already
        /// at the target value are skipped without counting.
        /// </summary>
        private int SetEnabledAuthoringBeamMeshRenderers(bool enabled)
        {
            int changed = 0;
            m_RendererIds.Clear();
            var authorings = UnityEngine.Object.FindObjectsOfType<VolumeLightBeamAuthoring>(true);
            for (int i = 0; i < authorings.Length; i++)
            {
                var authoring = authorings[i];
                if (authoring == null)
                {
                    continue;
                }

                var renderers = authoring.GetComponentsInChildren<MeshRenderer>(true);
                for (int j = 0; j < renderers.Length; j++)
                {
                    var renderer = renderers[j];
                    if (renderer == null || !renderer.gameObject.activeInHierarchy ||
                        !IsAuthoringBeamRenderer(authoring, renderer))
                    {
                        continue;
                    }

                    if (!m_RendererIds.Add(renderer.GetInstanceID()))
                    {
                        continue;
                    }

                    if (renderer.enabled == enabled)
                    {
                        continue;
                    }

                    renderer.enabled = enabled;
                    changed++;
                }
            }

            return changed;
        }

        /// <summary>
        /// A renderer counts as a beam renderer if its MeshFilter uses the same mesh as the
        /// authoring, or if any of its shared materials looks like a beam material by
        /// IsVlbeMaterial's name rules.
        /// </summary>
        private static bool IsAuthoringBeamRenderer(VolumeLightBeamAuthoring authoring, MeshRenderer renderer)
        {
            if (authoring == null || renderer == null)
            {
                return false;
            }

            var meshFilter = renderer.GetComponent<MeshFilter>();
            if (meshFilter != null &&
                meshFilter.sharedMesh != null &&
                authoring.mesh != null &&
                meshFilter.sharedMesh == authoring.mesh)
            {
                return true;
            }

            var materials = renderer.sharedMaterials;
            if (materials == null)
            {
                return false;
            }

            for (int i = 0; i < materials.Length; i++)
            {
                if (IsVlbeMaterial(materials[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every enabled, active Renderer in the scene. Sources are tallied per material
        /// slot, so one renderer with three materials adds three tallies, while a renderer with no
        /// materials adds a single "NoMaterial" tally.
        /// </summary>
        private void AuditGlobalRenderSources(
            out int rendererCount,
            out int materialCount,
            out int meshCount,
            out string topRenderSources)
        {
            rendererCount = 0;
            m_GlobalRenderSourceCounts.Clear();
            m_GlobalMaterialIds.Clear();
            m_GlobalMeshIds.Clear();

            var renderers = UnityEngine.Object.FindObjectsOfType<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                rendererCount++;
                var mesh = ResolveRendererMesh(renderer);
                if (mesh != null)
                {
                    m_GlobalMeshIds.Add(mesh.GetInstanceID());
                }

                var materials = renderer.sharedMaterials;
                if (materials == null || materials.Length == 0)
                {
                    AddGlobalRenderSource("NoMaterial");
                    continue;
                }

                for (int j = 0; j < materials.Length; j++)
                {
                    var material = materials[j];
                    if (material == null)
                    {
                        AddGlobalRenderSource("NullMaterial");
                        continue;
                    }

                    m_GlobalMaterialIds.Add(material.GetInstanceID());
                    AddGlobalRenderSource(BuildRenderSourceKey(renderer, material));
                }
            }

            materialCount = m_GlobalMaterialIds.Count;
            meshCount = m_GlobalMeshIds.Count;
            topRenderSources = FormatTopRenderSources();
        }

        private void AddGlobalRenderSource(string key)
        {
            // Null or empty keys are folded into a single "Unknown" bucket.
            if (string.IsNullOrEmpty(key))
            {
                key = "Unknown";
            }

            if (m_GlobalRenderSourceCounts.TryGetValue(key, out int count))
            {
                m_GlobalRenderSourceCounts[key] = count + 1;
            }
            else
            {
                m_GlobalRenderSourceCounts.Add(key, 1);
            }
        }

        /// <summary>
        /// Skinned renderers hold their mesh themselves; other renderers resolve through a
        /// MeshFilter. Renderers without one return null and are left out of the mesh count.
        /// </summary>
        private static Mesh ResolveRendererMesh(Renderer renderer)
        {
            if (renderer is SkinnedMeshRenderer skinnedMeshRenderer)
            {
                return skinnedMeshRenderer.sharedMesh;
            }

            var meshFilter = renderer.GetComponent<MeshFilter>();
            return meshFilter != null ? meshFilter.sharedMesh : null;
        }

        /// <summary>
        /// The owner is chosen in order of precedence: being under an authoring wins over a
        /// beam-like material, which wins over "Scene". The key is cut to 96 characters, so long
        /// names that share a 96-character prefix fall into the same tally.
        /// </summary>
        private static string BuildRenderSourceKey(Renderer renderer, Material material)
        {
            string owner = renderer.GetComponentInParent<VolumeLightBeamAuthoring>() != null
                ? "VLBEAuthoring"
                : (IsVlbeMaterial(material) ? "VLBE" : "Scene");
            string shader = material.shader != null ? material.shader.name : "NoShader";
            string materialName = material.name;
            string key = $"{owner}:{shader}/{materialName}";
            return key.Length <= 96 ? key : key.Substring(0, 96);
        }

        private static bool IsVlbeMaterial(Material material)
        {
            if (material == null)
            {
                return false;
            }

            // Matching is case-insensitive substring search: first on the shader name, then on the
            // material name.
            if (material.shader != null &&
                material.shader.name.IndexOf("VolumetricLightBeamEntity", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            string materialName = material.name;
            return materialName.IndexOf("VLBE", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   materialName.IndexOf("VolumetricLightBeam", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Sorts by count in descending order and joins the top five as "key=count" pairs separated
        /// by ';', for example "Scene:Standard/Floor=12;NullMaterial=2". List.Sort is not stable,
        /// so the order of tied counts is not fixed.
        /// </summary>
        private string FormatTopRenderSources()
        {
            if (m_GlobalRenderSourceCounts.Count == 0)
            {
                return "none";
            }

            m_GlobalRenderSourceScratch.Clear();
            foreach (var kvp in m_GlobalRenderSourceCounts)
            {
                m_GlobalRenderSourceScratch.Add(kvp);
            }

            m_GlobalRenderSourceScratch.Sort((a, b) => b.Value.CompareTo(a.Value));
            int take = Mathf.Min(5, m_GlobalRenderSourceScratch.Count);
            string result = string.Empty;
            for (int i = 0; i < take; i++)
            {
                if (i > 0)
                {
                    result += ";";
                }

                var item = m_GlobalRenderSourceScratch[i];
                result += item.Key + "=" + item.Value;
            }

            return result;
        }

        private static void LogRenderPathAudit(
            in BeamPerfFrameSnapshot snapshot,
            bool instrumentationEnabled,
            int ecsBeamEntityCount,
            int materialCount,
            int meshCount,
            int enabledAuthoringMeshRenderers,
            int duplicateVisualBeamCount,
            int disabledDuplicateRenderers,
            int globalRendererCount,
            int globalMaterialCount,
            int globalMeshCount,
            string topRenderSources)
        {
            // The root cause is worked out only when more than 80 percent of beams were dirty;
            // otherwise the log shows "None".
            string dirtyRootCause = snapshot.dirtyRatioPercent > 80
                ? ResolveDirtyRootCause(in snapshot)
                : "None";
            string fullUploadTrigger = snapshot.fullUploadCount > 0
                ? snapshot.reasonFullUpload.ToString()
                : "None";
            string fallbackDetail = BuildFallbackDetail(in snapshot);
            // Emits the whole audit as one log line so that each frame's figures stay together.
            Debug.Log(
                "[VLBE/RenderPathAudit] " +
                $"frame={Time.frameCount} instrumentationEnabled={instrumentationEnabled} " +
                $"path={snapshot.renderPath} " +
                $"draw(instanced/indirect)={snapshot.drawSubmissionsInstanced}/{snapshot.drawSubmissionsIndirect} " +
                $"legacyGroups={snapshot.legacyDrawGroups} " +
                $"fallback={snapshot.indirectFallbackReason} " +
                $"fallbackDetail={fallbackDetail} " +
                $"visible/total={snapshot.visibleBeamCount}/{snapshot.totalBeamCount} " +
                $"ecsBeamEntities={ecsBeamEntityCount} " +
                $"gpuUpload(active/capacity)={BeamGpuUploadRuntime.activeEntityCount}/{BeamGpuUploadRuntime.slotCapacity} " +
                $"indirectRunning={BeamGpuIndirectRenderSystem.IsRunning} " +
                $"useGpuStageLight={BeamGpuIndirectRenderSystem.ShouldUseGpuStageLightEffects()} " +
                $"resources(materials/meshes)={materialCount}/{meshCount} " +
                $"authoringMeshRenderers={enabledAuthoringMeshRenderers} " +
                $"duplicateVisual={duplicateVisualBeamCount} " +
                $"disabledDuplicateRenderers={disabledDuplicateRenderers} " +
                $"globalRenderers/materials/meshes={globalRendererCount}/{globalMaterialCount}/{globalMeshCount} " +
                $"topRenderSources={topRenderSources} " +
                $"dirtySample={snapshot.dirtyBeamCount}/{snapshot.totalBeamCount} " +
                $"dirtyRatio={snapshot.dirtyRatioPercent}% " +
                $"dirtyProducers(transform/colorIntensity/shape/cue)={snapshot.dirtyProducerTransformResolver}/{snapshot.dirtyProducerColorIntensityResolver}/{snapshot.dirtyProducerShapeResolver}/{snapshot.dirtyProducerCueActivation} " +
                $"dirtyRootCause={dirtyRootCause} " +
                $"upload(full/partial/ranges/bytes/recreate)={snapshot.fullUploadCount}/{snapshot.partialUploadCount}/{snapshot.uploadRangeCount}/{snapshot.uploadBytes}/{snapshot.bufferRecreateCount} " +
                $"fullUploadTrigger={fullUploadTrigger} " +
                $"config(preferIndirect/suppressLegacy/skipMeshSync/disableLegacyFallback/disableRender/disableUpload)=" +
                $"{BeamGpuIndirectRenderSystem.PreferIndirectRendering}/{BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible}/{BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility}/{BeamRuntimeDiagnosticsToggles.DisableLegacyFallback}/{BeamRuntimeDiagnosticsToggles.DisableVlbeRender}/{BeamRuntimeDiagnosticsToggles.DisableVlbeUpload}");
        }

        /// <summary>
        /// Reports a violation only when production indirect is intended, no kill switch is active,
        /// the benchmark is not skipping beam rendering and at least one beam is visible. Any
        /// instanced or legacy draw, no indirect draw, or any fallback reason other than None
        /// counts as a violation.
        /// </summary>
        private static void AssertProductionRenderPath(in BeamPerfFrameSnapshot snapshot)
        {
            if (!IsProductionIndirectIntent())
            {
                return;
            }

            if (BeamRuntimeDiagnosticsToggles.HasActiveKillSwitch)
            {
                return;
            }

            if (BeamBenchmarkRuntime.ShouldSkipBeamRender())
            {
                return;
            }

            if (snapshot.visibleBeamCount <= 0)
            {
                return;
            }

            bool violatesIndirectPolicy =
                snapshot.drawSubmissionsInstanced != 0 ||
                snapshot.legacyDrawGroups != 0 ||
                snapshot.drawSubmissionsIndirect <= 0 ||
                snapshot.indirectFallbackReason != BeamIndirectFallbackReason.None;

            if (!violatesIndirectPolicy)
            {
                return;
            }

            // Blames the instanced system when any instanced or legacy draws occurred; otherwise
            // it blames the indirect system, which failed to draw.
            string renderingSystem = snapshot.drawSubmissionsInstanced > 0 ||
                                     snapshot.legacyDrawGroups > 0
                ? nameof(BeamGpuInstancedRenderSystem)
                : nameof(BeamGpuIndirectRenderSystem);
            Debug.LogError(
                $"[VLBE/RenderPathAssert] Production indirect path violated. " +
                $"renderingSystem={renderingSystem} " +
                $"exactFallbackReason={snapshot.indirectFallbackReason} " +
                $"fallbackDetail={BuildFallbackDetail(in snapshot)} " +
                $"path={snapshot.renderPath} " +
                $"draw(instanced/indirect)={snapshot.drawSubmissionsInstanced}/{snapshot.drawSubmissionsIndirect} " +
                $"legacyGroups={snapshot.legacyDrawGroups} " +
                $"visible/total={snapshot.visibleBeamCount}/{snapshot.totalBeamCount} " +
                $"config(preferIndirect/suppressLegacy/skipMeshSync/isIndirectRunning)=" +
                $"{BeamGpuIndirectRenderSystem.PreferIndirectRendering}/{BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible}/{BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility}/{BeamGpuIndirectRenderSystem.IsRunning}");
        }

        private static bool IsProductionIndirectIntent()
        {
            // Both flags must be set: preferring indirect alone, with legacy suppression off, is
            // not treated as production intent.
            return BeamGpuIndirectRenderSystem.PreferIndirectRendering &&
                   BeamGpuIndirectRenderSystem.SuppressLegacyRendererWhenPossible;
        }

        /// <summary>
        /// Expands each prototype-related fallback reason with its own counters from the snapshot.
        /// Any other reason is shown by its enum name.
        /// </summary>
        private static string BuildFallbackDetail(in BeamPerfFrameSnapshot snapshot)
        {
            switch (snapshot.indirectFallbackReason)
            {
                case BeamIndirectFallbackReason.NoPrototypeEntities:
                    return "prototypeQueryEmpty";
                case BeamIndirectFallbackReason.MissingPrototypeRenderReference:
                    return $"missingRenderRef={snapshot.indirectPrototypeMissingRenderRefCount} candidates={snapshot.indirectPrototypeCandidateCount}";
                case BeamIndirectFallbackReason.MissingPrototypeMesh:
                    return $"missingMesh={snapshot.indirectPrototypeMissingMeshCount} candidates={snapshot.indirectPrototypeCandidateCount}";
                case BeamIndirectFallbackReason.MissingPrototypeMaterial:
                    return $"missingMaterial={snapshot.indirectPrototypeMissingMaterialCount} candidates={snapshot.indirectPrototypeCandidateCount}";
                case BeamIndirectFallbackReason.MixedPrototypeRenderKey:
                    return $"mixedKeys={snapshot.indirectPrototypeMixedKeyCount} renderable={snapshot.indirectPrototypeRenderableCount} visible={snapshot.indirectPrototypeVisibleCount}";
                case BeamIndirectFallbackReason.InvalidPrototype:
                    return $"invalidPrototype candidates={snapshot.indirectPrototypeCandidateCount} renderable={snapshot.indirectPrototypeRenderableCount} visible={snapshot.indirectPrototypeVisibleCount} missing(ref/mesh/mat)={snapshot.indirectPrototypeMissingRenderRefCount}/{snapshot.indirectPrototypeMissingMeshCount}/{snapshot.indirectPrototypeMissingMaterialCount} mixed={snapshot.indirectPrototypeMixedKeyCount}";
                default:
                    return snapshot.indirectFallbackReason.ToString();
            }
        }

        /// <summary>
        /// Picks the producer with the highest dirty count. Strict '&gt;' means ties keep the
        /// earlier producer: with transform=5, color=5 and shape=9 the result is
        /// "ShapeResolver(9)", and with transform=5 and color=5 alone it is "TransformResolver(5)".
        /// When all counts are zero the result is "UnknownDirtyFlags".
        /// </summary>
        private static string ResolveDirtyRootCause(in BeamPerfFrameSnapshot snapshot)
        {
            int max = snapshot.dirtyProducerTransformResolver;
            string cause = "TransformResolver";

            if (snapshot.dirtyProducerColorIntensityResolver > max)
            {
                max = snapshot.dirtyProducerColorIntensityResolver;
                cause = "ColorIntensityResolver";
            }

            if (snapshot.dirtyProducerShapeResolver > max)
            {
                max = snapshot.dirtyProducerShapeResolver;
                cause = "ShapeResolver";
            }

            if (snapshot.dirtyProducerCueActivation > max)
            {
                max = snapshot.dirtyProducerCueActivation;
                cause = "CueActivationSystem";
            }

            return max > 0 ? $"{cause}({max})" : "UnknownDirtyFlags";
        }
    }
}
