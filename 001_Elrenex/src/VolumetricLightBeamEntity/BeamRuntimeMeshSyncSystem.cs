/*
 * Keeps each beam's render mesh in step with its cone geometry, running after BeamDerivedSystem.
 * When both static flags on BeamGpuIndirectRenderSystem are set, it skips per-beam rebuilds and
 * points every beam with a render reference at one common mesh. Otherwise, each beam that is
 * flagged Cone-dirty and uses a shared mesh type gets a mesh config built from its cone data. The
 * config is hashed and checked against a stored signature component, so an unchanged config skips
 * the mesh lookup. New signature components go through a command buffer that is played back after
 * the loop, because structural changes are not allowed while iterating the query.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace VolumetricLightBeamEntity
{
    [UpdateInGroup(typeof(Unity.Entities.SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamDerivedSystem))]
    public partial class BeamRuntimeMeshSyncSystem : SystemBase
    {
        /// <summary>
        /// While the cached mesh and the entity count are unchanged, the indirect path rescans at
        /// most once every 45 frames.
        /// </summary>
        private const int IndirectCanonicalMeshScanIntervalFrames = 45;
        private EntityQuery m_RenderRefQuery;
        /// <summary>
        /// Starts far in the past so the interval never delays a first scan.
        /// </summary>
        private int m_LastIndirectCanonicalScanFrame = -9999;
        private UnityEngine.Mesh m_IndirectCanonicalMesh;
        /// <summary>
        /// Beam count seen at the last scan; if it differs from the current count, a rescan is
        /// forced before the interval ends.
        /// </summary>
        private int m_IndirectCanonicalCount;

        protected override void OnCreate()
        {
            m_RenderRefQuery = GetEntityQuery(
                ComponentType.ReadOnly<BeamTag>(),
                ComponentType.ReadOnly<BeamRenderReference>()
            );
        }

        protected override void OnUpdate()
        {
            if (BeamGpuIndirectRenderSystem.RuntimeSkipMeshSyncForIndirectCompatibility && BeamGpuIndirectRenderSystem.PreferIndirectRendering)
            {
                UnifyRenderReferenceMeshesForIndirect();
                return;
            }

            var ecb = new EntityCommandBuffer(Allocator.Temp);
            foreach (var (beamCone, beamState, beamStaticVariant, beamDirty, entity) in
                SystemAPI.Query<
                    RefRO<BeamCone>,
                    RefRO<BeamRuntimeState>,
                    RefRO<BeamStaticVariant>,
                    RefRO<BeamDirtyState>>()
                    .WithAll<BeamTag, BeamRenderReference>()
                    .WithEntityAccess())
            {
                // Beams that are not Cone-dirty or not Shared keep their current mesh.
                if ((beamDirty.ValueRO.flags & BeamDirtyFlags.Cone) != 0 && beamStaticVariant.ValueRO.meshType == BeamMeshType.Shared)
                {
                    var renderRef = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                    if (renderRef != null)
                    {
                        var meshConfig = VolumeLightBeamMeshGenerator.BuildRuntimeConfig(
                            beamStaticVariant.ValueRO.geomSides,
                            beamStaticVariant.ValueRO.geomSegments,
                            beamStaticVariant.ValueRO.geomCap,
                            beamState.ValueRO.maxGeometryDistance,
                            beamCone.ValueRO.coneRadiusStart,
                            beamState.ValueRO.coneRadiusEnd,
                            BeamMeshProfile.Cone);
                        // Configs with equal hashes are treated as the same mesh.
                        var newSignature = meshConfig.GetHashCode();

                        if (EntityManager.HasComponent<BeamRuntimeMeshSignature>(entity))
                        {
                            var signature = EntityManager.GetComponentData<BeamRuntimeMeshSignature>(entity);
                            // A matching signature skips GetOrCreateShared and leaves the mesh as
                            // it is.
                            if (signature.value == newSignature)
                                continue;

                            signature.value = newSignature;
                            EntityManager.SetComponentData(entity, signature);
                        }
                        else
                        {
                            // The add is deferred, so the signature only appears after playback;
                            // the mesh is still assigned below on this frame.
                            ecb.AddComponent(entity, new BeamRuntimeMeshSignature { value = newSignature });
                        }

                        var mesh = VolumeLightBeamMeshGenerator.GetOrCreateShared(meshConfig);
                        if (mesh != null && renderRef.mesh != mesh)
                            renderRef.mesh = mesh;
                    }
                }
            }

            ecb.Playback(EntityManager);
            ecb.Dispose();
        }

        private void UnifyRenderReferenceMeshesForIndirect()
        {
            // With no beams, the cache is cleared so the next beams that appear trigger a fresh
            // scan.
            int count = m_RenderRefQuery.CalculateEntityCount();
            if (count == 0)
            {
                m_IndirectCanonicalMesh = null;
                m_IndirectCanonicalCount = 0;
                return;
            }

            int frame = UnityEngine.Time.frameCount;
            // Example: with a cached mesh, an unchanged count of 10 and the last scan at frame
            // 100, frame 140 returns early (40 < 45), while frame 145 rescans.
            if (m_IndirectCanonicalMesh != null
                && m_IndirectCanonicalCount == count
                && frame - m_LastIndirectCanonicalScanFrame < IndirectCanonicalMeshScanIntervalFrames)
                return;

            using var entities = m_RenderRefQuery.ToEntityArray(Allocator.Temp);
            // The first beam that has a mesh replaces the cached mesh; the cache is kept only when
            // no beam has a mesh.
            UnityEngine.Mesh first = m_IndirectCanonicalMesh;
            for (int i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                var rr = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                if (rr != null && rr.mesh != null)
                {
                    first = rr.mesh;
                    break;
                }
            }

            // Nothing to unify, and the scan frame stays the same, so the scan is tried again next
            // frame.
            if (first == null)
                return;

            m_IndirectCanonicalMesh = first;
            m_IndirectCanonicalCount = count;
            m_LastIndirectCanonicalScanFrame = frame;

            for (int i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                var rr = EntityManager.GetComponentObject<BeamRenderReference>(entity);
                // Beams without a mesh are left alone rather than given the common one.
                if (rr == null || rr.mesh == null || rr.mesh == first)
                    continue;
                rr.mesh = first;
                if (EntityManager.HasComponent<BeamDirtyState>(entity))
                {
                    var d = EntityManager.GetComponentData<BeamDirtyState>(entity);
                    // Marks the swapped beam as Cone- and GpuPayload-dirty so systems that read
                    // these flags treat it as changed.
                    d.flags |= BeamDirtyFlags.Cone | BeamDirtyFlags.GpuPayload;
                    EntityManager.SetComponentData(entity, d);
                }
            }
        }
    }
}
