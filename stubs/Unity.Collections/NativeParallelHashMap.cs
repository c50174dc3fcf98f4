// Stand-in for Unity.Collections' NativeParallelHashMap<TKey,TValue>: a managed dictionary.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private Dictionary<TKey, TValue> m_Map;
        private int m_Capacity;

        public NativeParallelHashMap(int capacity, Allocator allocator)
        {
            m_Map = new Dictionary<TKey, TValue>(Math.Max(0, capacity));
            m_Capacity = capacity;
        }

        public bool IsCreated => m_Map != null;
        public bool IsEmpty => m_Map == null || m_Map.Count == 0;
        public int Count() => m_Map.Count;

        public int Capacity
        {
            get => Math.Max(m_Capacity, m_Map.Count);
            set => m_Capacity = Math.Max(m_Capacity, value);
        }

        public TValue this[TKey key]
        {
            get => m_Map.TryGetValue(key, out var v) ? v : throw new ArgumentException($"Key: {key} is not present in the NativeParallelHashMap.");
            set => m_Map[key] = value;
        }

        public bool TryAdd(TKey key, TValue item) => m_Map.TryAdd(key, item);
        public void Add(TKey key, TValue item) => m_Map.Add(key, item);
        public bool Remove(TKey key) => m_Map.Remove(key);
        public bool TryGetValue(TKey key, out TValue item) => m_Map.TryGetValue(key, out item);
        public bool ContainsKey(TKey key) => m_Map.ContainsKey(key);
        public void Clear() => m_Map.Clear();
        /// <summary>
        /// Only this copy's reference is cleared here; other copies of the struct still reach the
        /// same dictionary, whereas Unity.Collections frees the shared memory.
        /// </summary>
        public void Dispose() => m_Map = null;
    }
}
