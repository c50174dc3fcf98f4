/*
 * Picks each beam's update interval (near, mid or far, from its LOD policy) by its distance to the
 * main camera, and marks the beam's visibility and GPU payload dirty when that interval changes.
 * OnUpdate only acts on even frame counts, and only schedules the job once the camera has moved or
 * turned past small thresholds since the last scheduled pass. Each pass evaluates half the beams,
 * alternating halves through m_ScanIndex, so a full sweep takes two scheduled passes. Beams
 * carrying BeamEffectVisibilityState are left out by the query.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Profiling;

namespace VolumetricLightBeamEntity
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamDerivedSystem))]
    public partial struct BeamLodSystem : ISystem
    {
        private static readonly ProfilerMarker s_OnUpdateMarker;

        [Preserve]
        static BeamLodSystem()
        {
            s_OnUpdateMarker = new ProfilerMarker("VLBE.BeamLod.OnUpdate");
        }

        private const int CameraCheckEveryNFrames = 2;
        private const int LodScanStride = 2;
        private const float CameraMoveThresholdSqr = 0.04f;   // ~0.2 m
        private const float CameraRotateThresholdDeg = 0.75f;
        private const float LodHysteresis = 1.5f;

        private EntityQuery m_BeamQuery;
        private float3 m_LastCameraPos;
        private quaternion m_LastCameraRot;
        private bool m_HasLastCamera;
        private int m_ScanIndex;

        public void OnCreate(ref SystemState state)
        {
            m_BeamQuery = state.GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<LocalToWorld>(),
                    ComponentType.ReadOnly<BeamLodPolicy>(),
                    ComponentType.ReadWrite<BeamRuntimeState>(),
                    ComponentType.ReadWrite<BeamDirtyState>(),
                },
                None = new[] { ComponentType.ReadOnly<BeamEffectVisibilityState>() },
            });
        }


        public void OnUpdate(ref SystemState state)
        {
            using (s_OnUpdateMarker.Auto())
            {
            if (m_BeamQuery.IsEmptyIgnoreFilter) return;

            var camera = Camera.main;
            if (camera == null) return;

            int frame = Time.frameCount;
            if ((frame % CameraCheckEveryNFrames) != 0) return;

            float3 cameraPos = camera.transform.position;
            quaternion cameraRot = camera.transform.rotation;

            if (m_HasLastCamera)
            {
                float moveSqr = math.lengthsq(cameraPos - m_LastCameraPos);
                // The angle between two orientations is 2·acos(|dot|). The abs treats q and -q as
                // the same rotation, and min stops rounding above 1 from making acos return NaN.
                // For example, a dot of 0.99998 gives about 0.72°, which is under the threshold.
                float rotDeg = math.degrees(math.acos(math.min(1f, math.abs(math.dot(cameraRot.value, m_LastCameraRot.value)))) * 2f);
                if (moveSqr < CameraMoveThresholdSqr && rotDeg < CameraRotateThresholdDeg)
                    return;
            }

            // The pose is stored only when a job is scheduled. Slow drift therefore keeps adding
            // up against that pose until it crosses a threshold, rather than being reset every
            // frame.
            m_LastCameraPos = cameraPos;
            m_LastCameraRot = cameraRot;
            m_HasLastCamera = true;

            var job = new BeamLodJob
            {
                cameraPos = cameraPos,
                frame = m_ScanIndex++,
            };
            state.Dependency = job.ScheduleParallel(m_BeamQuery, state.Dependency);
            }
        }

        [BurstCompile]
        private partial struct BeamLodJob : IJobEntity
        {
            public float3 cameraPos;
            public int frame;

            private void Execute(
                [EntityIndexInQuery] int entityIndex,
                in LocalToWorld xf,
                in BeamLodPolicy lod,
                ref BeamRuntimeState runtime,
                ref BeamDirtyState dirty)
            {
                // With a stride of 2 and frame rising by one per scheduled pass, even-index beams
                // are checked on one pass and odd-index beams on the next.
                if ((entityIndex + frame) % LodScanStride != 0) return;

                float dist = math.distance(cameraPos, xf.Position);

                int current = runtime.updateInterval;
                int near = lod.nearUpdateInterval;
                int mid = lod.midUpdateInterval;
                int far = lod.farUpdateInterval;
                float midDist = lod.midDistance;
                float farDist = lod.farDistance;

                // A beam moves at most one level per evaluation, so going from near to far takes
                // two evaluations.
                int targetInterval = current;
                // Hysteresis example: with midDist 20, a near beam switches to mid only at 21.5 or
                // more, and goes back to near only below 18.5.
                if (current == near)
                {
                    if (dist >= midDist + LodHysteresis) targetInterval = mid;
                }
                else if (current == mid)
                {
                    if (dist >= farDist + LodHysteresis) targetInterval = far;
                    else if (dist < midDist - LodHysteresis) targetInterval = near;
                }
                else
                {
                    // Any interval equal to neither near nor mid is handled as far here.
                    if (dist < farDist - LodHysteresis) targetInterval = mid;
                }

                if (current == targetInterval) return;

                runtime.updateInterval = targetInterval;
                dirty.flags |= BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
            }
        }
    }
}
