using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public partial class BeamRaycastOcclusionSystem
    {
        /// <summary>
        /// Queues one ray per beam whose occlusion is enabled and whose interval has come round
        /// (every updateEveryNFrames frames, at least 1), cast from the beam origin along its
        /// forward axis up to its falloff end, then applies each result in queue order.
        /// </summary>
        protected override void OnUpdate()
        {
            if (m_OcclusionQuery.IsEmptyIgnoreFilter)
                return;

            int frame = Time.frameCount;
            m_PendingRays.Clear();

            NativeArray<Entity> entities = m_OcclusionQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                BeamOcclusionData occlusion = EntityManager.GetComponentData<BeamOcclusionData>(entity);
                if (!occlusion.enabled)
                    continue;

                if (frame % math.max(1, occlusion.updateEveryNFrames) != 0)
                    continue;

                LocalToWorld ltw = EntityManager.GetComponentData<LocalToWorld>(entity);
                BeamCone cone = EntityManager.GetComponentData<BeamCone>(entity);
                m_PendingRays.Add(new PendingOcclusionRay
                {
                    entity = entity,
                    origin = ltw.Position,
                    forward = math.normalizesafe(ltw.Forward, new float3(0f, 0f, 1f)),
                    maxDistance = math.max(0f, cone.fallOffEnd),
                    layerMask = occlusion.layerMask,
                    considerTriggers = occlusion.considerTriggers ? (byte)1 : (byte)0,
                    planeAlignment = occlusion.planeAlignment,
                    planeOffset = occlusion.planeOffset
                });
            }

            entities.Dispose();
            ExecuteSequentialRays();
            m_PendingRays.Clear();
        }
    }
}
