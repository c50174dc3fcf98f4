/*
 * Rebuilds the instance batches from visible beam entities every frame and submits them through
 * the legacy path. Entities flow through a query, a per-key accumulator and RenderBatches. The
 * batch dictionary persists across frames, and m_ActiveBatchKeys lists only the keys filled during
 * the current pass. Input, group and draw counts go to the perf instrumentation at the end.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public partial class BeamGpuInstancedRenderSystem
    {
        /// <summary>
        /// Legacy path: gathers the visible beams into one accumulator per mesh, material, sub-mesh
        /// and layer, then draws each batch. It stands aside when the indirect renderer drew this
        /// frame, when the accumulation mode does not use mesh rendering, or when a benchmark turns
        /// beam rendering or the legacy fallback off.
        /// </summary>
        protected override void OnUpdate()
        {
            // The using declaration closes the profiler sample when the method exits, including on
            // the early return.
            using var _ = s_OnUpdateMarker.Auto();

            if (BeamBenchmarkRuntime.ShouldSkipBeamRender() ||
                BeamRuntimeDiagnosticsToggles.DisableLegacyFallback ||
                !BeamAccumulationDebugRuntime.UsesLegacyMeshRendering() ||
                BeamGpuIndirectRenderSystem.ShouldSuppressLegacyRenderer())
            {
                return;
            }

            // Only the keys used last frame are cleared, so accumulators and their lists are
            // reused rather than reallocated. A cleared batch has zero matrices, which is what
            // re-registers its key below.
            for (int i = 0; i < m_ActiveBatchKeys.Count; i++)
                m_Batches[m_ActiveBatchKeys[i]].Clear();
            m_ActiveBatchKeys.Clear();

            // These counters exist only for the reports and the diagnostic log at the end.
            int candidates = 0, visible = 0, matched = 0;
            int missingRenderRef = 0, missingMesh = 0, missingMaterial = 0;

            foreach (var (ltw, payload, runtime, entity) in
                SystemAPI.Query<RefRO<LocalToWorld>, RefRO<BeamGpuPayload>, RefRO<BeamRuntimeState>>()
                    .WithAll<BeamTag>()
                    .WithEntityAccess())
            {
                candidates++;
                // Invisible beams count as candidates but are never drawn or checked further.
                if (!runtime.ValueRO.isVisible)
                    continue;

                visible++;
                // A missing component and a null managed reference both add to missingRenderRef.
                if (!EntityManager.HasComponent<BeamRenderReference>(entity))
                {
                    missingRenderRef++;
                    continue;
                }

                BeamRenderReference renderRef = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                if (renderRef == null)
                {
                    missingRenderRef++;
                    continue;
                }

                // The mesh is checked before the material, so a beam missing both is counted only
                // as a missing mesh.
                if (renderRef.mesh == null)
                {
                    missingMesh++;
                    continue;
                }

                if (renderRef.material == null)
                {
                    missingMaterial++;
                    continue;
                }

                matched++;
                // Beams that share mesh, material, sub-mesh and layer share one batch, and so
                // share draws.
                var key = new BeamRenderKey(renderRef.mesh, renderRef.material, renderRef.subMeshIndex, renderRef.layer);
                if (!m_Batches.TryGetValue(key, out BeamBatchAccumulator batch))
                {
                    batch = new BeamBatchAccumulator();
                    m_Batches.Add(key, batch);
                }

                // Only the first beam added to a batch this frame registers its key, so each key
                // appears once in the active list.
                if (batch.matrices.Count == 0)
                    m_ActiveBatchKeys.Add(key);

                // The world matrix and payload are appended together, keeping matrices and
                // payloads index-aligned within the batch.
                batch.Add(ToMatrix4x4(ltw.ValueRO.Value), payload.ValueRO);
            }

            int drawCount = 0;
            for (int i = 0; i < m_ActiveBatchKeys.Count; i++)
            {
                BeamRenderKey key = m_ActiveBatchKeys[i];
                BeamBatchAccumulator batch = m_Batches[key];
                RenderBatches(in key, batch);
                // Ceiling division gives the number of draws per batch. For a cap of 500, 1100
                // instances give (1100 + 499) / 500 = 3 draws, and 500 instances give exactly 1.
                drawCount += (batch.matrices.Count + MaxInstancesPerDraw - 1) / MaxInstancesPerDraw;
            }

            // The active key count is reported both as matched batches and as draw groups. The
            // second argument to ReportDrawSubmissions is always 0 from this path.
            BeamPerfInstrumentationRuntime.ReportLegacyRendererInput(
                candidates, visible, matched, m_ActiveBatchKeys.Count, missingRenderRef, missingMesh, missingMaterial);
            BeamPerfInstrumentationRuntime.ReportLegacyDrawGroups(m_ActiveBatchKeys.Count);
            BeamPerfInstrumentationRuntime.ReportDrawSubmissions(drawCount, 0);
            // Runs even when everything matched; what it logs depends on the counts passed in.
            MaybeLogMissingRenderResources(visible, matched, drawCount, missingRenderRef, missingMesh, missingMaterial);
        }
    }
}
