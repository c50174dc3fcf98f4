/*
 * Each simulation frame, this system rebuilds the world matrix of every beam entity that has an
 * owner link, a local transform, a LocalToWorld and a dirty state. It does this by combining the
 * owning config's root world position, rotation and scale with the beam's own local values. It
 * runs after BuilderGroupLightBuilderSystem and before StageLightCatalogBuildSystem. The config is
 * read from other entities through a read-only lookup inside a parallel job. The matrix is
 * written, and the Transform and GpuPayload flags raised, only when the result moves beyond a
 * small tolerance.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace VolumetricLightBeamEntity
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BuilderGroupLightBuilderSystem))]
    [UpdateBefore(typeof(StagelightEntitySystemRefactor.StageLightCatalogBuildSystem))]
    public partial struct BuilderGroupLightTransformSyncSystem : ISystem
    {
        /// <summary>
        /// The lookup is fetched fresh on each update as read-only, which lets the parallel job
        /// read config entities without write conflicts. The job is chained onto state.Dependency
        /// so it waits for earlier writers.
        /// </summary>
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            ComponentLookup<BuilderGroupLightConfig> configLookup = state.GetComponentLookup<BuilderGroupLightConfig>(true);

            SyncJob job = new SyncJob
            {
                configLookup = configLookup
            };

            state.Dependency = job.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        private partial struct SyncJob : IJobEntity
        {
            [ReadOnly] public ComponentLookup<BuilderGroupLightConfig> configLookup;

            private void Execute(
                in BuilderGroupLightBeamOwner owner,
                in BuilderGroupLightBeamLocalTransform localTransform,
                ref LocalToWorld localToWorld,
                ref BeamDirtyState dirty)
            {
                // Beams whose owner is null or has no config are skipped, and their LocalToWorld
                // and dirty flags stay as they were.
                if (owner.configEntity == Entity.Null || !configLookup.HasComponent(owner.configEntity))
                {
                    return;
                }

                BuilderGroupLightConfig config = configLookup[owner.configEntity];

                // 디자이너 spawner 경로와 동일한 규칙: root world + local transform 조합.
                float3 rootScale = SanitizeScale(config.rootScaleWs);
                quaternion rootRot = NormalizeQuaternion(config.rootRotationWs);
                float3 rootPos = config.rootPositionWs;

                // Root scale (2,1,0) becomes (2,1,1) after sanitizing, and a local scale of
                // (0.5,3,1) then gives (1,3,1). A product that lands near zero is sanitized again
                // to 1.
                float3 effectiveScale = SanitizeScale(new float3(
                    rootScale.x * localTransform.localScale.x,
                    rootScale.y * localTransform.localScale.y,
                    rootScale.z * localTransform.localScale.z));

                // The local offset is scaled by the root scale only, not the combined scale, and
                // then rotated into the root's frame. For example, local (1,0,0) with root scale
                // (2,1,1) places the beam 2 units out along the root's rotated x axis.
                float3 scaledLocalPos = new float3(
                    localTransform.localPosition.x * rootScale.x,
                    localTransform.localPosition.y * rootScale.y,
                    localTransform.localPosition.z * rootScale.z);

                float3 effectivePos = rootPos + math.mul(rootRot, scaledLocalPos);
                quaternion effectiveRot = math.mul(rootRot, localTransform.localRotation);
                float4x4 targetWorld = float4x4.TRS(effectivePos, effectiveRot, effectiveScale);

                // Writing only on a real change keeps unchanged beams from raising Transform and
                // GpuPayload every frame.
                if (!NearlyEqual(localToWorld.Value, targetWorld))
                {
                    localToWorld.Value = targetWorld;
                    // The flags are OR-ed in, so flags already set by other systems are kept.
                    dirty.flags |= BeamDirtyFlags.Transform | BeamDirtyFlags.GpuPayload;
                }
            }

            private static bool NearlyEqual(in float4x4 a, in float4x4 b)
            {
                // Each column is compared by squared distance up to 1e-8, so each column may
                // differ by a vector length of up to 1e-4.
                return math.lengthsq(a.c0 - b.c0) <= 1e-8f
                       && math.lengthsq(a.c1 - b.c1) <= 1e-8f
                       && math.lengthsq(a.c2 - b.c2) <= 1e-8f
                       && math.lengthsq(a.c3 - b.c3) <= 1e-8f;
            }

            /// <summary>
            /// Components with magnitude under 1e-4 are replaced with 1, not clamped. So
            /// (0,-2,0.00005) becomes (1,-2,1), and negative scales above the threshold are kept.
            /// </summary>
            private static float3 SanitizeScale(float3 s)
            {
                if (math.abs(s.x) < 0.0001f)
                {
                    s.x = 1f;
                }
                if (math.abs(s.y) < 0.0001f)
                {
                    s.y = 1f;
                }
                if (math.abs(s.z) < 0.0001f)
                {
                    s.z = 1f;
                }
                return s;
            }

            private static quaternion NormalizeQuaternion(quaternion q)
            {
                float lenSq = math.lengthsq(q.value);
                // A quaternion with squared length of 1e-8 or less is treated as the identity,
                // which avoids dividing by a value near zero. Any other quaternion is scaled to
                // unit length.
                if (lenSq <= 1e-8f)
                {
                    return quaternion.identity;
                }

                return new quaternion(q.value / math.sqrt(lenSq));
            }
        }
    }
}
