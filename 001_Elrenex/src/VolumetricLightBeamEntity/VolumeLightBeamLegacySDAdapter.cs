/*
 * Keeps an authoring component and its runtime entity in step with inspector data. It runs on
 * enable, on demand and, optionally, every LateUpdate. Each run hashes the whole authoring state
 * and returns early when the hash matches the last snapshot. A separate hash of the generated mesh
 * config decides between a full reapply and a lighter dynamic update. Outside play mode the only
 * action is regenerating the mesh when the geometry changed.
 */
using Unity.Mathematics;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// 桥接层：将外部 Legacy SD 风格对象参数（同步）转换到 ECS Authoring。
    /// 这个适配器不会移除你的 Effect Manager helper 链路，只做动态属性映射。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class VolumeLightBeamLegacySDAdapter : MonoBehaviour
    {
        [Header("Target")]
        public VolumeLightBeamAuthoring target;

        [Header("Sync")]
        public bool autoFindOnEnable = true;
        public bool syncEveryFrame = true;
        public bool syncTransformToEntity = true;
        public bool regenerateMeshWhenGeometryChanged = true;
        public bool forceMaterialInstancing = true;

        /// <summary>
        /// These hold the last applied hashes and are meaningful only once m_HasSnapshot is true.
        /// </summary>
        private int m_LastSignature;
        private int m_LastGeometrySignature;
        private bool m_HasSnapshot;

        private void OnEnable()
        {
            // Enabling always forces a full sync, whatever the stored hashes say.
            TryResolveReferences();
            SyncNow(true);
        }

        private void LateUpdate()
        {
            if (!syncEveryFrame)
            {
                return;
            }

            SyncNow(false);
        }

        [ContextMenu("Sync Entity Authoring -> Runtime")]
        public void SyncNowFromContextMenu()
        {
            SyncNow(true);
        }

        /// <summary>
        /// With autoFindOnEnable off, no lookup is done; it only reports whether a target was
        /// assigned by hand.
        /// </summary>
        private bool TryResolveReferences()
        {
            if (!autoFindOnEnable)
            {
                return target != null;
            }

            if (target == null)
            {
                target = GetComponent<VolumeLightBeamAuthoring>();
            }

            return target != null;
        }

        private void SyncNow(bool force)
        {
            if (!TryResolveReferences())
            {
                return;
            }

            int signature = ComputeSignature(target);
            int geometrySignature = ComputeGeometrySignature(target);
            // A forced call or the first call always proceeds; otherwise an unchanged full
            // signature skips all work.
            if (!force && m_HasSnapshot && signature == m_LastSignature)
            {
                return;
            }

            // A forced call or a missing snapshot counts as a geometry change, so the first sync
            // takes the full-apply path.
            bool geometryChanged = force || !m_HasSnapshot || geometrySignature != m_LastGeometrySignature;

            // The adapter's settings are pushed onto the target on every sync that gets this far.
            target.syncTransformToEntity = syncTransformToEntity;
            if (forceMaterialInstancing && target.material != null)
            {
                target.material.enableInstancing = true;
            }

            if (!Application.isPlaying)
            {
                if (geometryChanged && regenerateMeshWhenGeometryChanged && target.generateMeshFromConfig)
                {
                    target.RegenerateMeshFromConfig();
                }
            }
            else
            {
                if (geometryChanged)
                {
                    // The heavy path reapplies all runtime data and regenerates the mesh if
                    // allowed.
                    target.ForceApplyRuntimeData(regenerateMeshIfNeeded: regenerateMeshWhenGeometryChanged);
                }
                else
                {
                    // When the geometry hash is unchanged, only dynamic data is reapplied, with
                    // the cone shape recomputed.
                    target.ForceApplyRuntimeDynamicData(updateConeShape: true);
                }
            }

            // The snapshot is stored only after an apply. An early return for a missing target
            // leaves the previous hashes in place.
            m_LastSignature = signature;
            m_LastGeometrySignature = geometrySignature;
            m_HasSnapshot = true;
        }

        /// <summary>
        /// Combines hashes with seed 17 and multiplier 31, and unchecked lets the products wrap.
        /// Null mesh or material contributes 0, and each bool contributes 0 or 1.
        /// </summary>
        private static int ComputeSignature(VolumeLightBeamAuthoring t)
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + t.data.GetHashCode();
                hash = hash * 31 + (t.mesh != null ? t.mesh.GetInstanceID() : 0);
                hash = hash * 31 + (t.material != null ? t.material.GetInstanceID() : 0);
                hash = hash * 31 + t.subMeshIndex;
                hash = hash * 31 + t.layer;
                hash = hash * 31 + BoolToInt(t.generateMeshFromConfig);
                hash = hash * 31 + BoolToInt(t.useSharedGeneratedMesh);
                hash = hash * 31 + BoolToInt(t.syncTransformToEntity);
                return hash;
            }
        }

        /// <summary>
        /// Only the fields that feed into the built mesh config affect this hash, which is what
        /// separates geometry changes from other edits.
        /// </summary>
        private static int ComputeGeometrySignature(VolumeLightBeamAuthoring t)
        {
            BeamMeshConfig cfg = VolumeLightBeamMeshGenerator.BuildConfig(t.data);
            return cfg.GetHashCode();
        }

        private static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }
    }
}
