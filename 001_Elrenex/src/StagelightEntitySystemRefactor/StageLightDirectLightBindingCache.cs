/*
 * Takes a snapshot of the beam entities and their StageLightBeamBinding data from beamQuery into
 * persistent arrays. Each binding that has a light hash is indexed under up to four direct-light
 * scope keys, so a cue can reach beams by light id alone or narrowed by layer, group or both.
 * RebuildIfNeeded reuses everything unless the catalog version or the beam entity count has
 * changed. TryGetFirst and TryGetNext then walk the binding indices stored under the cue's
 * resolved scope hash, and those indices point into entities and bindings.
 * CountMatchesAndWarnMissing counts those hits over a set of active cues. Dispose frees all four
 * native containers.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using VolumetricLightBeamEntity;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Maps direct light scope hashes (light id plus optional layer/group) to beam binding indices.
    /// Rebuilt when the catalog version or the beam count changes.
    /// </summary>
    internal struct StageLightDirectLightBindingCache : IDisposable
    {
        public static bool RuntimeEnableDirectLightBindingDiagnostics;
        /// <summary>
        /// The values stored are indices into entities and bindings, not entities themselves.
        /// </summary>
        public NativeParallelMultiHashMap<int, int> directLightScopeHashToBindingIndex;
        /// <summary>
        /// Both arrays are filled from beamQuery during the same rebuild, so index b in each refers
        /// to the same beam.
        /// </summary>
        public NativeArray<Entity> entities;
        public NativeArray<StageLightBeamBinding> bindings;
        public NativeParallelHashMap<int, byte> warnedMissingLightHashes;
        public int catalogVersion;
        public int bindingCount;

        public void Dispose()
        {
            if (directLightScopeHashToBindingIndex.IsCreated) directLightScopeHashToBindingIndex.Dispose();
            if (entities.IsCreated) entities.Dispose();
            if (bindings.IsCreated) bindings.Dispose();
            if (warnedMissingLightHashes.IsCreated) warnedMissingLightHashes.Dispose();
            catalogVersion = int.MinValue;
            bindingCount = -1;
        }

        public void RebuildIfNeeded(ref SystemState state, EntityQuery beamQuery, EntityQuery catalogQuery)
        {
            // Only the entity count and the catalog version are compared, so a rebuild happens
            // just when one of them differs from the stored values.
            int currentBindingCount = beamQuery.CalculateEntityCount();
            int currentCatalogVersion = GetCatalogVersion(ref state, catalogQuery);
            if (directLightScopeHashToBindingIndex.IsCreated &&
                entities.IsCreated &&
                bindings.IsCreated &&
                catalogVersion == currentCatalogVersion &&
                bindingCount == currentBindingCount)
            {
                return;
            }

            Dispose();
            catalogVersion = currentCatalogVersion;
            bindingCount = currentBindingCount;
            // Each binding adds at most four keys, so 10 beams reserve room for 40 entries.
            int capacity = math.max(1, currentBindingCount * 4);
            directLightScopeHashToBindingIndex = new NativeParallelMultiHashMap<int, int>(capacity, Allocator.Persistent);
            entities = beamQuery.ToEntityArray(Allocator.Persistent);
            bindings = beamQuery.ToComponentDataArray<StageLightBeamBinding>(Allocator.Persistent);
            warnedMissingLightHashes = new NativeParallelHashMap<int, byte>(64, Allocator.Persistent);

            for (int b = 0; b < bindings.Length; b++)
            {
                // Passes b, the binding's array position, as the value stored under its scope
                // keys.
                AddDirectLightScopeBindings(bindings[b], b);
            }
        }

        private void AddDirectLightScopeBindings(in StageLightBeamBinding binding, int bindingIndex)
        {
            int lightHash = binding.lightIdHash;
            // Without a light hash a binding gets no keys, so direct-light lookups never find it.
            if (lightHash == 0)
            {
                return;
            }

            // The light-only key is always added, so a cue naming just the light id reaches every
            // beam with that light, whatever its layer or group.
            directLightScopeHashToBindingIndex.Add(
                StageLightEffectMath.BuildDirectLightScopeHash(lightHash, 0, 0),
                bindingIndex);

            // A binding with both layer and group hashes ends up under four keys: (light,0,0),
            // (light,layer,0), (light,0,group) and (light,layer,group); with only a layer hash it
            // gets two.
            if (binding.layerIdHash != 0)
            {
                directLightScopeHashToBindingIndex.Add(
                    StageLightEffectMath.BuildDirectLightScopeHash(lightHash, binding.layerIdHash, 0),
                    bindingIndex);
            }

            if (binding.groupIdHash != 0)
            {
                directLightScopeHashToBindingIndex.Add(
                    StageLightEffectMath.BuildDirectLightScopeHash(lightHash, 0, binding.groupIdHash),
                    bindingIndex);
            }

            if (binding.layerIdHash != 0 && binding.groupIdHash != 0)
            {
                directLightScopeHashToBindingIndex.Add(
                    StageLightEffectMath.BuildDirectLightScopeHash(lightHash, binding.layerIdHash, binding.groupIdHash),
                    bindingIndex);
            }
        }

        private static int GetCatalogVersion(ref SystemState state, EntityQuery catalogQuery)
        {
            // With no catalog entity the version is 0; GetSingletonEntity is only reached when the
            // query has entities.
            if (catalogQuery.IsEmptyIgnoreFilter)
            {
                return 0;
            }

            Entity catalogEntity = catalogQuery.GetSingletonEntity();
            return state.EntityManager.GetComponentData<StageLightCatalog>(catalogEntity).version;
        }

        public bool TryGetFirst(
            in StageLightCueElement cue,
            out int bindingIndex,
            out NativeParallelMultiHashMapIterator<int> iterator)
        {
            int scopeHash = StageLightEffectMath.ResolveDirectLightScopeHash(in cue);
            // A zero scope hash or an unbuilt map returns false with zeroed outputs, so callers
            // can use the same loop either way.
            if (scopeHash == 0 || !directLightScopeHashToBindingIndex.IsCreated)
            {
                bindingIndex = 0;
                iterator = default;
                return false;
            }

            return directLightScopeHashToBindingIndex.TryGetFirstValue(scopeHash, out bindingIndex, out iterator);
        }

        public bool TryGetNext(out int bindingIndex, ref NativeParallelMultiHashMapIterator<int> iterator)
        {
            return directLightScopeHashToBindingIndex.TryGetNextValue(out bindingIndex, ref iterator);
        }

        /// <summary>
        /// Counts map hits rather than cues; a cue whose scope key holds three bindings adds 3.
        /// </summary>
        public int CountMatchesAndWarnMissing(NativeArray<StageLightActiveCueElement> activeCues)
        {
            int matched = 0;
            for (int a = 0; a < activeCues.Length; a++)
            {
                StageLightCueElement cue = activeCues[a].cue;
                int lightHash = cue.targetLightIdHash;
                // Cues with no target light hash take no part in direct-light matching and are
                // skipped.
                if (lightHash == 0)
                {
                    continue;
                }

                if (!TryGetFirst(in cue, out int bindingIndex, out NativeParallelMultiHashMapIterator<int> iterator))
                {
                    WarnMissingLightHashOnce(lightHash);
                    continue;
                }

                // A do-while is used because TryGetFirst has already produced the first hit.
                do
                {
                    matched++;
                }
                while (TryGetNext(out bindingIndex, ref iterator));
            }

            return matched;
        }

        public void WarnMissingLightHashOnce(int lightIdHash)
        {
        }
    }
}
