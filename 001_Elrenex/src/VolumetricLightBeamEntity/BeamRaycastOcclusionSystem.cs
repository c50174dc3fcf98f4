/*
 * Keeps each beam's world-space occlusion plane in sync with physics raycasts. Queued ray requests
 * in m_PendingRays are cast one by one on the main thread. ApplyRaycastResult turns each hit into
 * a plane, or clears the plane on a miss. It writes the entity's runtime data and flags
 * BeamDirtyFlags.GpuPayload only when the stored plane actually changes.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;
using RaycastHit = UnityEngine.RaycastHit;

namespace VolumetricLightBeamEntity {
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamVisibilitySystem))]
    public partial class BeamRaycastOcclusionSystem : SystemBase {
        /// <summary>
        /// Compared against the squared length of the difference between all four plane components.
        /// For example, a change of 0.001 in one component gives 1e-6, which is not greater, so no
        /// update happens.
        /// </summary>
        private const float PlaneEpsilonSqr = 0.000001f;
        private const int RaycastBatchMinCommands = 16;

        private EntityQuery m_OcclusionQuery;

        [Preserve]
        protected override void OnCreate() {
            // Entities that have BeamEffectVisibilityState are excluded. Runtime data and dirty
            // state are read-write because plane results are written back to them.
            m_OcclusionQuery = GetEntityQuery(new EntityQueryDesc {
                All = new ComponentType[] {
                    ComponentType.ReadOnly<LocalToWorld>(),
                    ComponentType.ReadOnly<BeamCone>(),
                    ComponentType.ReadOnly<BeamOcclusionData>(),
                    ComponentType.ReadWrite<BeamOcclusionRuntimeData>(),
                    ComponentType.ReadWrite<BeamDirtyState>()
                },
                None = new ComponentType[] {
                    ComponentType.ReadOnly<BeamEffectVisibilityState>()
                }
            });
        }

        /// <summary>
        /// Requests are processed in list order. On a miss, hit stays default with a null collider,
        /// which ApplyRaycastResult treats as "no occluder".
        /// </summary>
        private void ExecuteSequentialRays() {
            for (int i = 0; i < this.m_PendingRays.Count; i++) {
                PendingOcclusionRay request = this.m_PendingRays[i];
                Ray ray = new Ray(new Vector3(request.origin.x, request.origin.y, request.origin.z),
                    new Vector3(request.forward.x, request.forward.y, request.forward.z));

                // A nonzero considerTriggers lets trigger colliders block the ray; zero ignores
                // them.
                RaycastHit hit = Physics.Raycast(
                    ray,
                    out RaycastHit hitData,
                    request.maxDistance,
                    request.layerMask,
                    request.considerTriggers != 0 ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore)
                    ? hitData
                    : default;

                this.ApplyRaycastResult(request, hit);
            }
        }

        private void ApplyRaycastResult(in PendingOcclusionRay request, in RaycastHit hit) {
            // The entity may have been destroyed, or may have lost these components, after the
            // request was queued. In that case the result is dropped.
            if (!this.EntityManager.Exists(request.entity) ||
                !this.EntityManager.HasComponent<BeamOcclusionRuntimeData>(request.entity) ||
                !this.EntityManager.HasComponent<BeamDirtyState>(request.entity)) {
                return;
            }

            BeamOcclusionRuntimeData runtimeData = this.EntityManager.GetComponentData<BeamOcclusionRuntimeData>(request.entity);
            BeamDirtyState dirtyState = this.EntityManager.GetComponentData<BeamDirtyState>(request.entity);

            if (hit.collider != null) {
                // Beam alignment faces the plane back against the beam direction. Otherwise the
                // hit surface normal is used, falling back to world up if it is zero.
                float3 planeNormalWs = request.planeAlignment == BeamOcclusionPlaneAlignment.Beam
                    ? -request.forward
                    : math.normalizesafe((float3)hit.normal, new float3(0f, 1f, 0f));
                // Normalised again because request.forward is not guaranteed to be unit length.
                planeNormalWs = math.normalizesafe(planeNormalWs, new float3(0f, 1f, 0f));
                float3 planePointWs = (float3)hit.point + (planeNormalWs * request.planeOffset);
                // Plane in the form n·p + d = 0 with d = -dot(n, point). For example, normal
                // (0,1,0) through point (0,2,0) gives (0,1,0,-2).
                float4 planeWorldSpace = new float4(planeNormalWs, -math.dot(planeNormalWs, planePointWs));

                // Writing only on a real change keeps the GPU payload from being rebuilt every
                // frame for a static occluder.
                if (!runtimeData.hasPlane || math.lengthsq(runtimeData.planeWs - planeWorldSpace) > PlaneEpsilonSqr) {
                    runtimeData.hasPlane = true;
                    runtimeData.planeWs = planeWorldSpace;
                    dirtyState.flags |= BeamDirtyFlags.GpuPayload;
                    this.EntityManager.SetComponentData(request.entity, runtimeData);
                    this.EntityManager.SetComponentData(request.entity, dirtyState);
                }
            }
            else if (runtimeData.hasPlane) {
                runtimeData.hasPlane = false;
                runtimeData.planeWs = float4.zero;
                dirtyState.flags |= BeamDirtyFlags.GpuPayload;
                this.EntityManager.SetComponentData(request.entity, runtimeData);
                this.EntityManager.SetComponentData(request.entity, dirtyState);
            }
        }

        /// <summary>
        /// Starts with room for 128 requests to avoid early reallocations.
        /// </summary>
        private readonly List<PendingOcclusionRay> m_PendingRays = new List<PendingOcclusionRay>(128);

        /// <summary>
        /// Snapshot of everything one ray needs, so its result can be applied to the entity later
        /// without re-reading beam components.
        /// </summary>
        private struct PendingOcclusionRay {
            public Entity entity;
            public float3 origin;
            public float3 forward;
            public float maxDistance;
            public int layerMask;
            public byte considerTriggers;
            public BeamOcclusionPlaneAlignment planeAlignment;
            public float planeOffset;
        }
    }
}
