/*
 * Broadcasts property changes to the baked beam entities of child authoring components.
 * CollectTargets fills the target list, and each Set*All method packs its arguments into one
 * BeamPropertyCommand with a float4 payload. EnqueueForAll then appends that command to every live
 * target's entity buffer in the default world. Values are not applied here; they wait in each
 * buffer in the order they were appended.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Effect Manager 对接层：把你的 COLOR/INTENSITY/EXTENT 驱动转换成 VLBE 顺序批处理命令。
    /// 不硬编码你的 Event 名称，保持外部工程自由。
    /// </summary>
    public sealed class VolumeLightBeamEffectManagerBridge : MonoBehaviour
    {
        /// <summary>
        /// Passed straight to GetComponentsInChildren, so inactive children are only collected when
        /// this is true.
        /// </summary>
        public bool includeInactive;
        public bool autoCollectOnStart = true;
        public List<VolumeLightBeamAuthoring> targets = new List<VolumeLightBeamAuthoring>(128);

        /// <summary>
        /// Targets are gathered once at start; beams added as children later are only picked up by
        /// calling CollectTargets again.
        /// </summary>
        private void Start()
        {
            if (autoCollectOnStart)
            {
                CollectTargets();
            }
        }

        [ContextMenu("Collect Targets")]
        public void CollectTargets()
        {
            // Clearing first means repeated calls rebuild the list instead of adding duplicates.
            targets.Clear();
            VolumeLightBeamAuthoring[] all = GetComponentsInChildren<VolumeLightBeamAuthoring>(includeInactive);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null)
                {
                    targets.Add(all[i]);
                }
            }
        }

        /// <summary>
        /// 内部/外围强度统一入队。
        /// </summary>
        public void SetIntensityAll(float inside, float outside)
        {
            // The payload puts inside intensity in x and outside intensity in y; z and w are
            // unused.
            var cmd = new BeamPropertyCommand
            {
                type = BeamPropertyCommandType.SetIntensity,
                value = new float4(inside, outside, 0f, 0f)
            };
            EnqueueForAll(cmd);
        }

        /// <summary>
        /// 颜色统一入队（传线性颜色）。
        /// </summary>
        public void SetColorAll(Color linearColor)
        {
            // The input is already linear and is queued as is, since the command sets the linear
            // flat color.
            Color c = linearColor;
            // The payload holds linear RGBA in xyzw.
            var cmd = new BeamPropertyCommand
            {
                type = BeamPropertyCommandType.SetColor,
                value = new float4(c.r, c.g, c.b, c.a)
            };
            EnqueueForAll(cmd);
        }

        /// <summary>
        /// 聚光角度统一入队。
        /// </summary>
        public void SetSpotAngleAll(float spotAngleDeg)
        {
            // Only x is used and it is in degrees.
            var cmd = new BeamPropertyCommand
            {
                type = BeamPropertyCommandType.SetSpotAngle,
                value = new float4(spotAngleDeg, 0f, 0f, 0f)
            };
            EnqueueForAll(cmd);
        }

        /// <summary>
        /// 衰减终点统一入队（决定光锥长度）。
        /// </summary>
        public void SetFalloffEndAll(float falloffEnd)
        {
            // Only x is used, carrying the falloff end distance.
            var cmd = new BeamPropertyCommand
            {
                type = BeamPropertyCommandType.SetFalloffEnd,
                value = new float4(falloffEnd, 0f, 0f, 0f)
            };
            EnqueueForAll(cmd);
        }

        /// <summary>
        /// Returns silently when there is no default world. Targets that are null, have no runtime
        /// entity or whose entity no longer exists are skipped, so commands to them are dropped
        /// rather than deferred.
        /// </summary>
        private void EnqueueForAll(in BeamPropertyCommand cmd)
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return;
            }

            EntityManager em = world.EntityManager;
            for (int i = 0; i < targets.Count; i++)
            {
                VolumeLightBeamAuthoring authoring = targets[i];
                if (authoring == null || !authoring.TryGetRuntimeEntity(out Entity entity) || !em.Exists(entity))
                {
                    continue;
                }

                // The buffer is added before the call that fetches it, because adding it is a
                // structural change that would invalidate a handle obtained earlier.
                if (!em.HasBuffer<BeamPropertyCommand>(entity))
                {
                    em.AddBuffer<BeamPropertyCommand>(entity);
                }

                DynamicBuffer<BeamPropertyCommand> buffer = em.GetBuffer<BeamPropertyCommand>(entity);
                // Existing commands are kept, so several calls in the same frame queue in call
                // order.
                buffer.Add(cmd);
            }
        }
    }
}
