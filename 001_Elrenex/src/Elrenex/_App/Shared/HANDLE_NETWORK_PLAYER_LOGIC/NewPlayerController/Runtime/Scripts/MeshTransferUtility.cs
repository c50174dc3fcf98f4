/*
 * Copies skinned meshes from one character hierarchy onto another and points them at the second
 * skeleton. TransferMeshes collects every SkinnedMeshRenderer under each root, keyed by GameObject
 * name, and pairs each source renderer with a target renderer. It tries an exact name first, then
 * FindMatchingRenderer's ranked name match. It then overwrites the target renderer's mesh,
 * materials, bone array, root bone, blend shape weights and bounds. Bones are remapped by name
 * against every Transform under the target root. TransferFromInspector runs the same static path
 * from the component's context menu, using the serialized fields below as arguments.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts
{
    /// <summary>
    /// Utility để chuyển Mesh từ Avatar A → Avatar B,
    /// sau đó rebind lại Bone để mesh vẫn di chuyển theo khung xương B.
    /// 
    /// Hỗ trợ:
    ///  - SkinnedMeshRenderer (quần áo, tóc, giáp, sách, …)
    ///  - Materials, BlendShapes weights
    ///  - Rebind Bones tìm theo tên (chính xác)
    ///  - Fuzzy matching cho undress_, remesh_ và tên khác nhau
    /// 
    /// USAGE (tại Editor):
    ///  Gắn script vào 1 GameObject bất kỳ.
    ///  Gán:
    ///    sourceModel — model chứa mesh nguồn (A) — lấy mesh from here
    ///    targetModel — model sẽ nhận mesh (B) — paste mesh vào đây
    /// </summary>
    public class MeshTransferUtility : MonoBehaviour
    {
        /// <summary>
        /// Root of the hierarchy whose renderers supply the meshes; it is read and never modified.
        /// </summary>
        [Header("Models")]
        [Tooltip("Model nguồn (A) - lấy mesh từ đây")]
        [SerializeField] private Transform sourceModel;

        /// <summary>
        /// Root whose renderers are overwritten and whose transforms supply the bones for
        /// rebinding.
        /// </summary>
        [Tooltip("Model đích (B) - paste mesh vào đây")]
        [SerializeField] private Transform targetModel;

        [Header("Options")]
        [Tooltip("Nếu bật, sẽ transfer cả Materials")]
        [SerializeField] private bool transferMaterials = true;

        [Tooltip("Nếu bật, sẽ transfer BlendShape weights")]
        [SerializeField] private bool transferBlendShapes = true;

        [Tooltip("Nếu bật, sẽ rebind bones từ target skeleton")]
        [SerializeField] private bool rebindBones = true;

        // ================================================
        // PUBLIC STATIC METHOD: transfer mesh
        // ================================================
        public static void TransferMeshes(Transform sourceRoot, Transform targetRoot,
            bool transferMaterials = true,
            bool transferBlendShapes = true,
            bool rebindBones = true)
        {
            // Either root missing ends the call before anything is collected or changed.
            if (sourceRoot == null || targetRoot == null)
            {
                Debug.LogError("[MeshTransferUtility] Source hoặc Target là null!");
                return;
            }

            // ============================================
            // STEP 1: Lấy tất cả SkinnedMeshRenderer trong Source
            // ============================================
            var sourceRenderers = new Dictionary<string, SkinnedMeshRenderer>();
            // Duplicate names under the source keep only the first renderer found, so later
            // same-named renderers are never transferred.
            CollectRenderers(sourceRoot, sourceRenderers);

            // With no source renderers there is nothing to pair, so the target is left untouched.
            if (sourceRenderers.Count == 0)
            {
                Debug.LogWarning("[MeshTransferUtility] Không tìm thấy SkinnedMeshRenderer nào trong source!");
                return;
            }

            // ============================================
            // STEP 2: Lấy tất cả SkinnedMeshRenderer trong Target
            // ============================================
            var targetRenderers = new Dictionary<string, SkinnedMeshRenderer>();
            // An empty target dictionary is not an error here: every source renderer later fails
            // to match and is counted as skipped.
            CollectRenderers(targetRoot, targetRenderers);

            // ============================================
            // STEP 3: Lấy tất cả Bone trong Target skeleton
            // ============================================
            var targetBones = new Dictionary<string, Transform>();
            // When rebinding is off, targetBones stays empty and is never read.
            if (rebindBones)
            {
                CollectBones(targetRoot, targetBones);
            }

            // ============================================
            // STEP 4: Transfer từng mesh
            // ============================================
            int transferred = 0;
            // skipped counts only renderers with no match; a renderer that throws below is counted
            // in neither total, so the two can add up to less than the source count.
            int skipped = 0;

            foreach (var kvp in sourceRenderers)
            {
                string renderName = kvp.Key;
                SkinnedMeshRenderer srcRenderer = kvp.Value;

                // Matched targets are never removed from targetRenderers, so several source
                // renderers can land on the same target; the one processed last overwrites the
                // others.
                if (!targetRenderers.TryGetValue(renderName, out SkinnedMeshRenderer dstRenderer))
                {
                    // ⭐ Fuzzy matching: thử tìm mesh tương tự
                    dstRenderer = FindMatchingRenderer(renderName, targetRenderers);
                }

                if (dstRenderer == null)
                {
                    Debug.LogWarning($"[MeshTransferUtility] ⚠️ Không tìm thấy [{renderName}] trong target - bỏ qua");
                    skipped++;
                    continue;
                }

                // An exception aborts only this renderer, and steps already done on it stay
                // applied. For example, the mesh may be swapped while its bones are not.
                try
                {
                    // 1) Copy mesh
                    dstRenderer.sharedMesh = srcRenderer.sharedMesh;

                    // 2) Copy materials
                    if (transferMaterials)
                    {
                        // The target then renders with the same material assets as the source, and
                        // the array length follows the source.
                        dstRenderer.sharedMaterials = srcRenderer.sharedMaterials;
                    }

                    // 3) Rebind bones
                    int blendShapeCount = 0;
                    int bonesCount = 0;
                    // Rebinding is skipped when the source has no mesh, since there are no bone
                    // weights to drive.
                    if (rebindBones && srcRenderer.sharedMesh != null)
                    {
                        // ⭐ Lấy bone names từ source
                        string[] boneNames = new string[srcRenderer.bones.Length];
                        for (int i = 0; i < srcRenderer.bones.Length; i++)
                        {
                            // A null source bone becomes an empty name, which the remap below
                            // cannot look up, so that slot falls through to the fallback.
                            boneNames[i] = srcRenderer.bones[i] != null ? srcRenderer.bones[i].name : "";
                        }

                        // ⭐ Remap bones theo target skeleton
                        Transform[] newBones = new Transform[boneNames.Length];
                        // The new array keeps the source's length and order, because the mesh's
                        // bone weights refer to bones by index. For example, source bones [Hips,
                        // Spine, hand_L] with only Hips and Spine present in the target give
                        // [target Hips, target Spine, source hand_L].
                        for (int i = 0; i < boneNames.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(boneNames[i]) 
                                && targetBones.TryGetValue(boneNames[i], out Transform targetBone))
                            {
                                newBones[i] = targetBone;
                            }
                            else
                            {
                                // Fallback: dùng bone cũ (có thể sai nhưng không crash)
                                newBones[i] = srcRenderer.bones[i];
                            }
                        }

                        // The whole array is assigned in one step, so the bone order above is what
                        // the shared mesh sees.
                        dstRenderer.bones = newBones;
                        bonesCount = newBones.Length;

                        // ⭐ Copy rootBone
                        if (srcRenderer.rootBone != null && targetBones.TryGetValue(srcRenderer.rootBone.name, out Transform newRootBone))
                        {
                            dstRenderer.rootBone = newRootBone;
                        }
                    }

                    // 4) Copy BlendShape weights
                    if (transferBlendShapes && srcRenderer.sharedMesh != null)
                    {
                        // The loop runs over the source mesh's blend shape count. The target was
                        // given that same sharedMesh above, so the indices refer to the same
                        // shapes on both renderers.
                        blendShapeCount = srcRenderer.sharedMesh.blendShapeCount;
                        for (int i = 0; i < blendShapeCount; i++)
                        {
                            float weight = srcRenderer.GetBlendShapeWeight(i);
                            dstRenderer.SetBlendShapeWeight(i, weight);
                        }
                    }

                    // 5) Copy localBounds để mesh không disappear
                    dstRenderer.localBounds = srcRenderer.localBounds;

                    Debug.Log($"[MeshTransferUtility] ✅ Transferred [{renderName}]: mesh, {(transferMaterials ? dstRenderer.sharedMaterials.Length + " mats" : "no mats")}, {(rebindBones ? bonesCount + " bones" : "no rebind")}, {(transferBlendShapes ? blendShapeCount + " blendshapes" : "no blendshapes")}");
                    transferred++;
                }
                catch (Exception e)
                {
                    // The error is only logged. The loop continues with the next renderer, and
                    // this one adds to neither counter.
                    Debug.LogError($"[MeshTransferUtility] ❌ Failed [{renderName}]: {e.Message}");
                }
            }

            Debug.Log($"[MeshTransferUtility] === Done: {transferred} transferred, {skipped} skipped ===");
        }

        // ================================================
        // HELPER: Invoke companion method từ inspector
        // ================================================
        [ContextMenu("Transfer Meshes")]
        public void TransferFromInspector()
        {
            // Lets the transfer run from the component's context menu using the inspector-assigned
            // roots and option flags.
            TransferMeshes(sourceModel, targetModel, transferMaterials, transferBlendShapes, rebindBones);
        }

        // ================================================
        // HELPER: Lấy tên gốc (bỏ prefix undress_/remesh_)
        // ================================================
        private static string GetBaseName(string name)
        {
            // Drops everything up to and including the first underscore and lowercases the rest.
            // For example, "undress_Shirt" becomes "shirt" and "a_b_c" becomes "b_c". A name with
            // no underscore, or with its only underscore at the end, is just lowercased, so
            // "Shirt_" stays "shirt_".
            int underscoreIndex = name.IndexOf('_');
            if (underscoreIndex < 0 || underscoreIndex >= name.Length - 1)
                return name.ToLower();

            return name.Substring(underscoreIndex + 1).ToLower();
        }

        // ================================================
        // HELPER: Fuzzy match renderer theo tên
        // ================================================
        private static SkinnedMeshRenderer FindMatchingRenderer(string sourceName, Dictionary<string, SkinnedMeshRenderer> targetRenderers)
        {
            // 1) Thử exact match trước
            if (targetRenderers.TryGetValue(sourceName, out var exact))
                return exact;

            // Each target is ranked and the lowest priority wins, with ties broken by the smallest
            // length difference. For example, with source "undress_Shirt", the target
            // "remesh_Shirt" has the same base and gets priority 2 with difference 1. The target
            // "ShirtLong" only has a base containing "shirt", so it gets priority 5 with
            // difference 4, and "remesh_Shirt" is chosen.
            string sourceBase = GetBaseName(sourceName);
            string sourceLower = sourceName.ToLower();

            // 2) Tìm best match theo base name
            SkinnedMeshRenderer best = null;
            int bestPriority = int.MaxValue;
            int bestLengthDiff = int.MaxValue;

            foreach (var kvp in targetRenderers)
            {
                string targetName = kvp.Key;
                string targetLower = targetName.ToLower();
                string targetBase = GetBaseName(targetName);

                // Every branch below either sets a real priority or skips the target, so
                // int.MaxValue never survives into the comparison.
                int priority = int.MaxValue;
                int lengthDiff = 0;

                // Priority 2: cùng base name
                if (sourceBase == targetBase)
                {
                    priority = 2;
                    // All comparisons use lowercased names or bases, so matching ignores case. In
                    // each containment branch the longer name minus the shorter name is never
                    // negative.
                    lengthDiff = Mathf.Abs(targetName.Length - sourceName.Length);
                }
                // Priority 3: target chứa source
                else if (targetLower.Contains(sourceLower))
                {
                    priority = 3;
                    lengthDiff = targetName.Length - sourceName.Length;
                }
                // Priority 4: source chứa target
                else if (sourceLower.Contains(targetLower))
                {
                    priority = 4;
                    lengthDiff = sourceName.Length - targetName.Length;
                }
                // Priority 5: base contains other base
                else if (targetBase.Contains(sourceBase))
                {
                    priority = 5;
                    lengthDiff = targetBase.Length - sourceBase.Length;
                }
                // Priority 6: other base contains source base
                else if (sourceBase.Contains(targetBase))
                {
                    priority = 6;
                    lengthDiff = sourceBase.Length - targetBase.Length;
                }
                else
                {
                    continue;
                }

                // The strict less-than means that on an exact tie in priority and length, the
                // first candidate in iteration order is kept.
                if (priority < bestPriority || (priority == bestPriority && lengthDiff < bestLengthDiff))
                {
                    bestPriority = priority;
                    bestLengthDiff = lengthDiff;
                    best = kvp.Value;
                }
            }

            if (best != null)
            {
                Debug.Log($"[MeshTransferUtility] 🔍 Fuzzy matched [{sourceName}] → [{best.gameObject.name}] (priority {bestPriority})");
            }

            // The result is null when no target shares a base name or has a name or base that
            // contains, or is contained by, the source's.
            return best;
        }

        // ================================================
        // HELPER: Collect renderers by name
        // ================================================
        private static void CollectRenderers(Transform root, Dictionary<string, SkinnedMeshRenderer> dict)
        {
            // The true argument includes renderers on inactive objects, so disabled clothing is
            // paired too. The first renderer for each name, in GetComponentsInChildren order,
            // wins.
            SkinnedMeshRenderer[] renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (var r in renderers)
            {
                string name = r.gameObject.name;
                if (!dict.ContainsKey(name))
                {
                    dict[name] = r;
                }
                else
                {
                    Debug.LogWarning($"[MeshTransferUtility] Duplicate renderer name [{name}] - chỉ dùng cái đầu tiên");
                }
            }
        }

        // ================================================
        // HELPER: Collect all bones by name
        // ================================================
        private static void CollectBones(Transform root, Dictionary<string, Transform> dict)
        {
            // Every Transform under the root is stored, including the root itself and non-bone
            // objects such as renderer GameObjects. Any of them can therefore be chosen as a bone
            // by name. Duplicate names silently keep the first one found.
            Transform[] allTransforms = root.GetComponentsInChildren<Transform>(true);
            foreach (var t in allTransforms)
            {
                // Cách đơn giản: lưu tất cả transform
                if (!dict.ContainsKey(t.name))
                {
                    dict[t.name] = t;
                }
            }
        }
    }
}
