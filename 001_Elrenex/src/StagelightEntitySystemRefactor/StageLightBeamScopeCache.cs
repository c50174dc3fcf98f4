/*
 * Turns a cue's target layer or group into ranges of beam indices. RebuildIfNeeded keeps two
 * multi-hash maps from FNV-1a hashes of layer and group ids to their catalog indices, rebuilding
 * them only when the catalog version or either array length changes. AddGroupScopeRanges and
 * AddLayerScopeRanges then look up the cue's target hash and re-check each candidate with
 * CueMatchesCatalogId. For each match they append a (first beam, count) pair to the caller's list
 * and return the total beam count. RebuildIfNeeded must run before either Add method, or the maps
 * are not created and both return 0. The owner must call Dispose, because the maps are persistent
 * allocations.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Maps layer and group id hashes to catalog indices so cue scopes resolve to contiguous beam ranges.
    /// Rebuilt when the catalog version or the layer/group counts change.
    /// </summary>
    internal struct StageLightBeamScopeCache : IDisposable
    {
        /// <summary>
        /// Multi-maps are used because more than one id can produce the same hash, so a key can
        /// hold several catalog indices.
        /// </summary>
        public NativeParallelMultiHashMap<int, int> layerHashToLayerIndex;
        public NativeParallelMultiHashMap<int, int> groupHashToGroupIndex;
        /// <summary>
        /// These are the inputs of the last rebuild; Dispose resets them to int.MinValue and -1, so
        /// a later comparison with real values cannot match.
        /// </summary>
        public int catalogVersion;
        public int layerCount;
        public int groupCount;

        public bool IsCreated => layerHashToLayerIndex.IsCreated && groupHashToGroupIndex.IsCreated;

        public void RebuildIfNeeded(NativeArray<StageLightLayerElement> layers, NativeArray<StageLightGroupElement> groups, int currentCatalogVersion)
        {
            // A change in layer or group count forces a rebuild even when the catalog version is
            // unchanged.
            if (IsCreated &&
                catalogVersion == currentCatalogVersion &&
                layerCount == layers.Length &&
                groupCount == groups.Length)
            {
                return;
            }

            // Frees the previous maps before new ones replace them, since persistent native memory
            // is not reclaimed automatically.
            Dispose();
            catalogVersion = currentCatalogVersion;
            layerCount = layers.Length;
            groupCount = groups.Length;
            // The math.max(1, …) gives an empty catalog a valid capacity, so the maps still exist
            // and IsCreated lets the next call with the same inputs return early.
            layerHashToLayerIndex = new NativeParallelMultiHashMap<int, int>(
                math.max(1, layers.Length),
                Allocator.Persistent);
            groupHashToGroupIndex = new NativeParallelMultiHashMap<int, int>(
                math.max(1, groups.Length),
                Allocator.Persistent);

            for (int i = 0; i < layers.Length; i++)
            {
                StageLightLayerElement layer = layers[i];
                int layerHash = StageLightEffectMath.Fnv1a(in layer.layerId);
                // Entries whose hash is 0 are never added, so no lookup can reach them through the
                // map.
                if (layerHash != 0)
                {
                    layerHashToLayerIndex.Add(layerHash, i);
                }
            }

            for (int i = 0; i < groups.Length; i++)
            {
                StageLightGroupElement group = groups[i];
                int groupHash = StageLightEffectMath.Fnv1a(in group.groupId);
                if (groupHash != 0)
                {
                    groupHashToGroupIndex.Add(groupHash, i);
                }
            }
        }

        public void Dispose()
        {
            if (layerHashToLayerIndex.IsCreated) layerHashToLayerIndex.Dispose();
            if (groupHashToGroupIndex.IsCreated) groupHashToGroupIndex.Dispose();
            catalogVersion = int.MinValue;
            layerCount = -1;
            groupCount = -1;
        }

        public int AddGroupScopeRanges(
            NativeList<int2> scopeRanges,
            in StageLightCueElement cue,
            NativeArray<StageLightGroupElement> groups)
        {
            int found = 0;
            // With no entry for the cue's group hash, the method returns 0 and leaves scopeRanges
            // untouched.
            if (!IsCreated ||
                !groupHashToGroupIndex.TryGetFirstValue(cue.targetGroupIdHash, out int groupIndex, out NativeParallelMultiHashMapIterator<int> iterator))
            {
                return 0;
            }

            do
            {
                StageLightGroupElement group = groups[groupIndex];
                // The hash only picks candidates; a group is kept only if it satisfies both the
                // cue's layer target and its group target.
                if (StageLightEffectMath.CueMatchesCatalogId(cue.targetLayerIdHash, in cue.targetLayerId, in group.layerId) &&
                    StageLightEffectMath.CueMatchesCatalogId(cue.targetGroupIdHash, in cue.targetGroupId, in group.groupId))
                {
                    // x holds the first beam index and y the beam count; a group at firstBeamIndex
                    // 12 with beamCount 4 adds (12, 4) and raises found by 4.
                    int2 range = new int2(group.firstBeamIndex, group.beamCount);
                    scopeRanges.Add(range);
                    found += group.beamCount;
                }
            }
            while (groupHashToGroupIndex.TryGetNextValue(out groupIndex, ref iterator));

            return found;
        }

        public int AddLayerScopeRanges(
            NativeList<int2> scopeRanges,
            in StageLightCueElement cue,
            NativeArray<StageLightLayerElement> layers)
        {
            int found = 0;
            if (!IsCreated ||
                !layerHashToLayerIndex.TryGetFirstValue(cue.targetLayerIdHash, out int layerIndex, out NativeParallelMultiHashMapIterator<int> iterator))
            {
                return 0;
            }

            do
            {
                StageLightLayerElement layer = layers[layerIndex];
                // Layer scope checks only the layer target; the cue's group fields play no part
                // here.
                if (StageLightEffectMath.CueMatchesCatalogId(cue.targetLayerIdHash, in cue.targetLayerId, in layer.layerId))
                {
                    int2 range = new int2(layer.firstBeamIndex, layer.beamCount);
                    scopeRanges.Add(range);
                    found += layer.beamCount;
                }
            }
            while (layerHashToLayerIndex.TryGetNextValue(out layerIndex, ref iterator));

            return found;
        }
    }
}
