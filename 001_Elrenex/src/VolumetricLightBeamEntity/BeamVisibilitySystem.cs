using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Profiling;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

namespace VolumetricLightBeamEntity
{
    /*
     This system is the FIRST high-impact optimization layer for 10 million beams.

     It has two main jobs:
       1) Frustum culling (camera-based): skip invisible beams from rendering.
       2) Distance fade state (camera-based): calculate visibility for beams near frustum and farther fade logic.

     Distinction from modern LOD:
       - This system answers: "Can this beam be seen by this camera?"
       - LOD answers: "How detailed should this beam be at this distance?"

     10M target details:
       - Extremely tight struct access (value copies only)
       - No managed object writes inside jobs
       - Per-frame stride update (1/2 or 1/4 entities) for heavy CPU relief
       - Optional camera movement threshold: system can return early when camera hardly changed
    */
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamLodSystem))]
    public partial class BeamVisibilitySystem : SystemBase
    {
        // Screen/culling update stride: 1=every frame, 2=half per frame, 4=quarter per frame.
        private const int VisibilityStride = 2;

        // Camera check frequency: 1=same-frame check, 2/4=reuse previous camera.
        private const int CameraCheckEveryNFrames = 1;

        // If camera change is minimal, rerun may be skipped.
        private const float CameraMoveThresholdSqr = 0.0025f;
        private const float CameraRotateThresholdDeg = 0.25f;

        // CPU dirty flags are set only if fade state changes.
        private const float FadeDirtyEpsilon = 0.01f;

        private EntityQuery m_BeamQuery;
        private readonly Plane[] m_FrustumPlanes = new Plane[6];

        // Last camera position/rotation for skip control.
        private float3 m_LastCameraPos;
        private quaternion m_LastCameraRot;
        private bool m_HasLastCamera;

        // Passes run since the pose or the beams last changed; skipping waits for a full stride cycle.
        private int m_PassesSinceChange;
        private EntityQuery m_MovedBeamQuery;
        private EntityQuery m_AddedBeamQuery;

        private static readonly ProfilerMarker s_OnUpdateMarker = new ProfilerMarker("VLBE.BeamVisibility.OnUpdate");

        [Preserve]
        protected override void OnCreate()
        {
            // Beams carrying BeamEffectVisibilityState are excluded so this system never writes
            // their runtime state.
            m_BeamQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<LocalToWorld>(),
                    ComponentType.ReadOnly<BeamCone>(),
                    ComponentType.ReadOnly<BeamFadeAndCulling>(),
                    ComponentType.ReadWrite<BeamRuntimeState>(),
                    ComponentType.ReadWrite<BeamDirtyState>()
                },
                None = new[]
                {
                    // Holders with effect-level visibility use dedicated EffectVisibilityJob.
                    ComponentType.ReadOnly<BeamEffectVisibilityState>()
                }
            });

            m_MovedBeamQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<LocalToWorld>(), ComponentType.ReadOnly<BeamCone>() },
                None = new[] { ComponentType.ReadOnly<BeamEffectVisibilityState>() }
            });
            m_MovedBeamQuery.SetChangedVersionFilter(ComponentType.ReadOnly<LocalToWorld>());
            m_AddedBeamQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<BeamCone>(), ComponentType.ReadOnly<BeamFadeAndCulling>() },
                None = new[] { ComponentType.ReadOnly<BeamEffectVisibilityState>() }
            });
            m_AddedBeamQuery.SetOrderVersionFilter();
        }

        [Preserve]
        protected override void OnUpdate()
        {
            using (s_OnUpdateMarker.Auto())
            {

            // Cause: While m_BeamQuery is empty, it must work even with a safe return.
            // If skipped: Runtime state is not updated, should have used previous frame state inadvertently.
            // Skip situation: Although it creates a small overhead in a stable scene with 0 beams, 
            // it is prevented by IJobEntity filters; it exits early.
            // If it is not used: Very minimal CPU load is saved.
            // Extra: None
            if (m_BeamQuery.IsEmptyIgnoreFilter)
                return;

            // Cause: If Camera.main is null, performing frustum culling is not possible.
            // If skipped: Camera CalculateFrustumPlanes would throw a null exception.
            // Skip situation: In Build/Editor View, while the camera is loading or when SubScene has not fully loaded the camera.
            // Extra: None
            var camera = Camera.main;
            if (camera == null)
                return;

            // Cause: The stride has been reduced for a heavy stress scene (for example, 10 million entities).
            // If skipped: it would run identical BeamVisibility checks every frame, producing unnecessary CPU load.
            // Skip situation: When camera is not checked for per-frame beams, previous visibility remains valid for a few frames.
            // If it is not used: ZeroValue; it just removes the CPU optimization. So must use skipping.
            // Extra: CameraCheckEveryNFrames>1 Camera is not handled on every frame; good for low-precision motion.
            int frame = Time.frameCount;
            // With a value of 1 this check never returns. A larger value skips whole frames, and
            // then the entity stride below only covers the frames that pass this check.
            if ((frame % CameraCheckEveryNFrames) != 0)
                return;

            // Detect if camera has moved significantly.
            var cameraPos = (float3)camera.transform.position;
            var cameraRot = (quaternion)camera.transform.rotation;
            // On the first pass there is no previous pose, so culling always runs and the pose is
            // recorded.
            bool beamsChanged = !m_MovedBeamQuery.IsEmpty || !m_AddedBeamQuery.IsEmpty;
            bool poseSettled = false;
            if (m_HasLastCamera)
            {
                float moveSq = math.lengthsq(cameraPos - m_LastCameraPos);
                // Angle between the two rotations: acos of |dot| gives half the angle, so the
                // result is doubled. The abs treats q and -q as the same rotation, and the clamp
                // keeps float error from pushing acos past 1 into NaN.
                float rotDelta = math.degrees(math.acos(math.clamp(math.abs(math.dot(cameraRot.value, m_LastCameraRot.value)), 0f, 1f))) * 2f;
                // Both deltas must be under threshold to skip. 0.0025 squared is a 0.05 unit move,
                // so any move of 0.05 or more, or a turn of 0.25 degrees or more, reruns culling.
                if (moveSq < CameraMoveThresholdSqr && rotDelta < CameraRotateThresholdDeg)
                    poseSettled = true;
            }

            if (!poseSettled || beamsChanged)
                m_PassesSinceChange = 0;
            else if (m_PassesSinceChange >= VisibilityStride)
                return;
            m_PassesSinceChange++;

            // The reference pose is stored only when a pass runs, so slow drift below the
            // thresholds still adds up against the last culled pose and eventually triggers a
            // rerun.
            m_LastCameraPos = cameraPos;
            m_LastCameraRot = cameraRot;
            m_HasLastCamera = true;

            // Cause: Since culling data is calculated for SphereInFrustum within Job,
            // Camera's 6 planes should be calculated once per frame on the main thread.
            // If skipped: Accessing camera info within Job is not recommended and cannot be done as managed data.
            // If it is not used: Job could not perform culling reliably.
            // Extra: None
            GeometryUtility.CalculateFrustumPlanes(camera, m_FrustumPlanes);

            // Create job on the basis of value snapshot; not touching camera managed object in parallel job.
            var visibilityJob = new BeamVisibilityJob
            {
                cameraPos = cameraPos,
                frame = frame,
                fadeDirtyEpsilon = FadeDirtyEpsilon,
                plane0 = ToPlaneFloat4(m_FrustumPlanes[0]),
                plane1 = ToPlaneFloat4(m_FrustumPlanes[1]),
                plane2 = ToPlaneFloat4(m_FrustumPlanes[2]),
                plane3 = ToPlaneFloat4(m_FrustumPlanes[3]),
                plane4 = ToPlaneFloat4(m_FrustumPlanes[4]),
                plane5 = ToPlaneFloat4(m_FrustumPlanes[5])
            };

            // Scheduled in parallel over the explicit query; the stride filter is applied inside the job.
            Dependency = visibilityJob.ScheduleParallel(m_BeamQuery, Dependency);
            }
        }

        /// <summary>
        /// Packs a Plane as normal.xyz plus distance, the layout DistanceToPlane in the job
        /// expects.
        /// </summary>
        private static float4 ToPlaneFloat4(Plane plane)
        {
            return new float4(plane.normal.x, plane.normal.y, plane.normal.z, plane.distance);
        }

        /// <summary>
        /// Main-thread version of the sphere test, with the same rule as the job's SphereInFrustum.
        /// </summary>
        private static bool SphereInFrustum(Plane[] planes, float3 center, float radius)
        {
            var c = new Vector3(center.x, center.y, center.z);
            for (int i = 0; i < planes.Length; i++)
            {
                // Unity Plane.GetDistanceToPoint: positive in front of the plane.
                // If distance is less than -radius, the point is outside the frustum.
                if (planes[i].GetDistanceToPoint(c) < -radius)
                    return false;
            }
            return true;
        }

        // Annotate this job explicitly to force native Burst compilation even in Build.
        [BurstCompile]
        private partial struct BeamVisibilityJob : IJobEntity
        {
            public float3 cameraPos;
            /// <summary>
            /// Taken from Time.frameCount, so the stride pattern changes each frame.
            /// </summary>
            public int frame;
            public float fadeDirtyEpsilon;

            public float4 plane0;
            public float4 plane1;
            public float4 plane2;
            public float4 plane3;
            public float4 plane4;
            public float4 plane5;

            private void Execute(
                [EntityIndexInQuery] int entityIndex,
                in LocalToWorld xf,
                in BeamCone cone,
                in BeamFadeAndCulling fade,
                ref BeamRuntimeState runtime,
                ref BeamDirtyState dirty)
            {
                // Cause: Determine which entity is processed from its index with stride in each frame.
                // If skipped: when stride is not used, all entities are processed every frame.
                // If it is not used: CPU load increases greatly, optimization goal i.e. 10M stress test is not achieved.
                if (((entityIndex + frame) % VisibilityStride) != 0)
                    return;
                // Cause: Transform must be from a flag that has already been written by the Authoring/Bootstrap baker.
                // If it is not used: Culling is calculated at origin, which can cause beam to appear/disappear incorrectly.
                var worldPos = xf.Position;

                // Cause: Determines geometry worked on once with LocalToWorld.
                // If skipped: should have used cone.range only for SphereInFrustum radius.
                // If it is not used: it would appear as a small / could be incorrectly culled.
                var xRow = new float3(xf.Value.c0.x, xf.Value.c0.y, xf.Value.c0.z);
                var yRow = new float3(xf.Value.c1.x, xf.Value.c1.y, xf.Value.c1.z);
                var zRow = new float3(xf.Value.c2.x, xf.Value.c2.y, xf.Value.c2.z);
                float maxScale = math.max(math.length(xRow), math.max(math.length(yRow), math.length(zRow)));
                // Bounding radius is the larger of geometry distance and fallOffEnd, at least 1,
                // times the largest axis scale (at least 0.01). Example: fallOffEnd 8,
                // maxGeometryDistance 5, scales 1/2/1 gives radius 16.
                float radius = math.max(1f, math.max(runtime.maxGeometryDistance, cone.fallOffEnd)) * math.max(0.01f, maxScale);

                // Cause: First determine the visibility according to the frustum.
                // If it is not used: VFX is visible even when it appears to be out of camera view.
                bool visible = true;
                if (fade.enableFrustumCulling)
                {
                    // A sphere counts as visible unless it lies fully behind some plane. A sphere
                    // that is partly inside, or near a corner, may pass, so the test can only keep
                    // extra beams, never drop visible ones.
                    visible = SphereInFrustum(worldPos,
                        radius,
                        plane0,
                        plane1,
                        plane2,
                        plane3,
                        plane4,
                        plane5);
                }

                // Cause: fadeOutBegin/fadeOutEnd values are used to fade and hide beams by distance.
                // Skip situation: Can turn off distance fade according to scene design; stress test goal is still achieved.
                // Extra: Provides “visual performance”, also “distance LOD” in classical road/street light scenarios.
                float distance = math.distance(cameraPos, worldPos);
                float targetFade = 1f;
                if (visible && fade.fadeOutEnd > 0f)
                {
                    if (fade.fadeOutBegin > 0f && fade.fadeOutEnd > fade.fadeOutBegin)
                    {
                        // Fade is measured from the sphere surface, not the beam origin, and is
                        // clamped to zero when the camera is inside the sphere.
                        float fadeDistance = math.max(0f, distance - radius);
                        // Linear ramp from 1 at fadeOutBegin to 0 at fadeOutEnd. Example: begin
                        // 20, end 40, surface distance 30 gives 0.5.
                        targetFade = 1f - math.saturate((fadeDistance - fade.fadeOutBegin) / (fade.fadeOutEnd - fade.fadeOutBegin));
                    }

                    // Hidden only once the surface is past fadeOutEnd, where the ramp has already
                    // reached zero. This way the beam fades out before it disappears.
                    if ((distance - radius) > fade.fadeOutEnd)
                        visible = false;
                }
                else if (fade.fadeOutBegin > 0f && fade.fadeOutEnd > fade.fadeOutBegin)
                {
                    float fadeDistance = math.max(0f, distance - radius);
                    targetFade = 1f - math.saturate((fadeDistance - fade.fadeOutBegin) / (fade.fadeOutEnd - fade.fadeOutBegin));
                }

                // Keeps targetFade within 0..1 whichever branch set it.
                targetFade = math.saturate(targetFade);

                // Perform state writes only when decision is changed, to minimize effect side-effects in CPU and render loop.
                if (runtime.isVisible != visible)
                {
                    runtime.isVisible = visible;
                    // Flags are only ORed in here; clearing them is left to whatever consumes
                    // BeamDirtyFlags.
                    dirty.flags |= BeamDirtyFlags.Visibility;
                }

                // Small fade changes of 0.01 or less are dropped and the stored value is left as
                // it is, so GpuPayload is not raised every frame for a beam the camera drifts
                // past.
                if (math.abs(runtime.fadeOutFactor - targetFade) > fadeDirtyEpsilon)
                {
                    runtime.fadeOutFactor = targetFade;
                    dirty.flags |= BeamDirtyFlags.GpuPayload;
                }
            }

            private static bool SphereInFrustum(float3 center,
                float radius,
                float4 p0,
                float4 p1,
                float4 p2,
                float4 p3,
                float4 p4,
                float4 p5)
            {
                // Same information as Unity CalculateFrustumPlanes standard plane layout: normal.xyz + distance.
                // outside test: distance < -radius means the sphere is outside at least one plane.
                return DistanceToPlane(p0, center) >= -radius &&
                       DistanceToPlane(p1, center) >= -radius &&
                       DistanceToPlane(p2, center) >= -radius &&
                       DistanceToPlane(p3, center) >= -radius &&
                       DistanceToPlane(p4, center) >= -radius &&
                       DistanceToPlane(p5, center) >= -radius;
            }

            private static float DistanceToPlane(float4 plane, float3 point)
            {
                // Signed distance is positive on the side the normal faces, which is the inside of
                // a frustum plane.
                return math.dot(plane.xyz, point) + plane.w;
            }
        }
    }
}
