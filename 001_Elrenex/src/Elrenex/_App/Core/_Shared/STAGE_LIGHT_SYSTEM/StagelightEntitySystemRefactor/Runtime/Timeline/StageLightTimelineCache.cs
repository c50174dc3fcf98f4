/*
 * Turns timeline JSON into a StageLightPreparedTimeline and reuses earlier work where it can.
 * TryPrepareFromJson hashes the JSON and checks a small in-memory cache keyed by that hash. On a
 * miss it tries an on-disk binary cache, and only then parses the JSON. Every result is stored in
 * memory, and parsed results are also offered to the disk cache through
 * StageLightTimelineBinaryModel. Both disk steps return at once while
 * EnablePersistentBinaryTimelineCache is false. The memory cache is guarded by one lock and keeps
 * the two most recently added timelines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StagelightEntitySystemRefactor;
using Unity.Collections;
using UnityEngine;

namespace Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline
{
    public static class StageLightTimelineCache
    {
        private const string CacheFolderName = "StageLightTimelineCache";
        /// <summary>
        /// Eviction is first-in-first-out by insertion time. A cache hit does not move an entry
        /// back in the order.
        /// </summary>
        private const int MaxPreparedMemoryCacheEntries = 2;
        private const bool EnablePersistentBinaryTimelineCache = false;
        private static readonly object s_preparedMemoryCacheLock = new object();
        private static readonly Dictionary<int, StageLightPreparedTimeline> s_preparedMemoryCache
            = new Dictionary<int, StageLightPreparedTimeline>();
        /// <summary>
        /// Holds the keys of s_preparedMemoryCache in insertion order, oldest at the front. Each
        /// key appears once, because replacing an entry does not enqueue it again.
        /// </summary>
        private static readonly Queue<int> s_preparedMemoryCacheOrder = new Queue<int>();

        private static string s_cacheDirectory;

        /// <summary>
        /// Runs before the first scene loads and stores the path. Later calls to GetPath and
        /// IsReady then read a plain string instead of calling the Unity API.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CaptureCacheDirectory()
        {
            s_cacheDirectory = Path.Combine(Application.persistentDataPath, CacheFolderName);
        }

        /// <summary>
        /// This stays false until CaptureCacheDirectory has run.
        /// </summary>
        public static bool IsReady => !string.IsNullOrEmpty(s_cacheDirectory);

        public static string GetPath(int sourceHash)
        {
            if (string.IsNullOrEmpty(s_cacheDirectory))
            {
                return null;
            }

            // The hash is formatted as an unsigned value in eight uppercase hex digits, so
            // negative hashes still give a fixed-width name: -1 becomes FFFFFFFF.sltb.
            return Path.Combine(s_cacheDirectory, ((uint)sourceHash).ToString("X8") + StageLightTimelineBinaryModel.FileExtension);
        }

        /// <summary>
        /// Returns false when the cache is disabled, the directory is not known yet, the file is
        /// missing, reading throws, or the binary model rejects the bytes. The hash stored in the
        /// file is discarded.
        /// </summary>
        public static bool TryLoad(int sourceHash, List<StageLightCueElement> cues, List<StageLightShaderCueElement> shaderCues)
        {
            if (!EnablePersistentBinaryTimelineCache)
            {
                return false;
            }

            var path = GetPath(sourceHash);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }

            try
            {
                var bytes = File.ReadAllBytes(path);
                return StageLightTimelineBinaryModel.TryLoad(bytes, cues, shaderCues, out _);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the cache folder on first use. Any I/O error is swallowed, and the caller's
        /// lists are left as they were.
        /// </summary>
        public static void Save(int sourceHash, List<StageLightCueElement> cues, List<StageLightShaderCueElement> shaderCues)
        {
            if (!EnablePersistentBinaryTimelineCache)
            {
                return;
            }

            var path = GetPath(sourceHash);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var bytes = StageLightTimelineBinaryModel.Serialize(cues, shaderCues, sourceHash);
                File.WriteAllBytes(path, bytes);
            }
            catch
            {
                // Cache writes are best-effort. The runtime still has a fresh JSON parse fallback.
            }
        }

        /// <summary>
        /// Prepares the timeline only to fill the caches and report its hash. The prepared object
        /// stays reachable through the memory cache.
        /// </summary>
        public static bool TryBakeFromJson(string json, out int sourceHash)
        {
            if (!TryPrepareFromJson(json, out var preparedTimeline))
            {
                sourceHash = 0;
                return false;
            }

            sourceHash = preparedTimeline.SourceHash;
            return true;
        }

        /// <summary>
        /// The order of checks matters, because a memory hit skips both the disk and the parse. On
        /// a disk hit the lists come straight from the file. On a parse, the hash reported by
        /// TryParse replaces the one computed here. Empty or whitespace-only JSON, or a failed
        /// parse, returns false with a null timeline.
        /// </summary>
        public static bool TryPrepareFromJson(string json, out StageLightPreparedTimeline preparedTimeline)
        {
            preparedTimeline = null;
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            int sourceHash = StageLightTimelineJsonModel.Fnv1a(json);
            // The lookup here and the later insert take the lock separately. Two threads preparing
            // the same JSON can therefore both parse it, and the later RememberPrepared replaces
            // the earlier entry.
            if (TryGetPreparedFromMemory(sourceHash, out preparedTimeline))
            {
                return true;
            }

            // These are starting capacities only. The lists grow as needed and become the prepared
            // timeline's own lists.
            var cues = new List<StageLightCueElement>(256);
            var shaderCues = new List<StageLightShaderCueElement>(64);
            if (TryLoad(sourceHash, cues, shaderCues))
            {
                preparedTimeline = new StageLightPreparedTimeline(sourceHash, json.Length, cues, shaderCues);
                RememberPrepared(preparedTimeline);
                return true;
            }

            if (!StageLightTimelineJsonModel.TryParse(json, cues, shaderCues, out sourceHash))
            {
                return false;
            }

            Save(sourceHash, cues, shaderCues);

            preparedTimeline = new StageLightPreparedTimeline(sourceHash, json.Length, cues, shaderCues);
            RememberPrepared(preparedTimeline);
            return true;
        }

        private static bool TryGetPreparedFromMemory(int sourceHash, out StageLightPreparedTimeline preparedTimeline)
        {
            preparedTimeline = null;
            // Hash 0 is never stored, so a lookup with it always misses.
            if (sourceHash == 0)
            {
                return false;
            }

            lock (s_preparedMemoryCacheLock)
            {
                return s_preparedMemoryCache.TryGetValue(sourceHash, out preparedTimeline);
            }
        }

        private static void RememberPrepared(StageLightPreparedTimeline preparedTimeline)
        {
            if (preparedTimeline == null || preparedTimeline.SourceHash == 0)
            {
                return;
            }

            lock (s_preparedMemoryCacheLock)
            {
                // Replacing an existing key keeps its original queue position and does not enqueue
                // it again. This keeps the queue and the dictionary the same size.
                if (s_preparedMemoryCache.ContainsKey(preparedTimeline.SourceHash))
                {
                    s_preparedMemoryCache[preparedTimeline.SourceHash] = preparedTimeline;
                    return;
                }

                s_preparedMemoryCache[preparedTimeline.SourceHash] = preparedTimeline;
                s_preparedMemoryCacheOrder.Enqueue(preparedTimeline.SourceHash);

                // Example with the limit of 2: adding A, B and C enqueues all three, then this
                // loop removes A.
                while (s_preparedMemoryCacheOrder.Count > MaxPreparedMemoryCacheEntries)
                {
                    int oldestHash = s_preparedMemoryCacheOrder.Dequeue();
                    s_preparedMemoryCache.Remove(oldestHash);
                }
            }
        }
    }

    /// <summary>
    /// Holds the cue lists together with a native copy of the cues, and registers itself with
    /// StageLightPreparedTimelineRegistry when it is constructed.
    /// </summary>
    public sealed class StageLightPreparedTimeline
    {
        public StageLightPreparedTimeline(
            int sourceHash,
            int jsonLength,
            List<StageLightCueElement> cues,
            List<StageLightShaderCueElement> shaderCues)
        {
            SourceHash = sourceHash;
            JsonLength = jsonLength;
            // The given lists are kept by reference, not copied. A null list becomes an empty one.
            Cues = cues ?? new List<StageLightCueElement>(0);
            ShaderCues = shaderCues ?? new List<StageLightShaderCueElement>(0);
            // CueArray is built only here, so later edits to Cues are not reflected in it.
            CueArray = CreateCueArray(Cues);
            StageLightPreparedTimelineRegistry.Register(this);
        }

        public int SourceHash { get; }
        public int JsonLength { get; }
        public List<StageLightCueElement> Cues { get; }
        public List<StageLightShaderCueElement> ShaderCues { get; }
        public Unity.Collections.NativeArray<StageLightCueElement> CueArray { get; }

        /// <summary>
        /// Copies the cues into a Persistent NativeArray, whose memory stays allocated until
        /// Dispose is called on it. Null or empty input returns a default, unallocated array, whose
        /// IsCreated is false.
        /// </summary>
        private static Unity.Collections.NativeArray<StageLightCueElement> CreateCueArray(List<StageLightCueElement> cues)
        {
            if (cues == null || cues.Count == 0)
            {
                return default;
            }

            var nativeArray = new Unity.Collections.NativeArray<StageLightCueElement>(
                cues.Count,
                Allocator.Persistent,
                Unity.Collections.NativeArrayOptions.UninitializedMemory);

            for (int i = 0; i < cues.Count; i++)
            {
                nativeArray[i] = cues[i];
            }

            return nativeArray;
        }
    }
}
