// Stand-in for Unity.Collections' NativeParallelMultiHashMap<TKey,TValue>: a managed key → list-of-values map.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private sealed class Data
        {
            public readonly Dictionary<TKey, List<TValue>> map = new Dictionary<TKey, List<TValue>>();
            public int count;
            public int capacity;
        }

        private Data m_Data;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator)
        {
            m_Data = new Data { capacity = capacity };
        }

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => m_Data == null || m_Data.count == 0;
        public int Count() => m_Data.count;

        public int Capacity
        {
            get => m_Data.capacity;
            set => m_Data.capacity = Math.Max(m_Data.capacity, value);
        }

        public void Add(TKey key, TValue item)
        {
            if (!m_Data.map.TryGetValue(key, out var list))
            {
                list = new List<TValue>();
                m_Data.map.Add(key, list);
            }

            list.Add(item);
            m_Data.count++;
        }

        public int Remove(TKey key)
        {
            if (!m_Data.map.TryGetValue(key, out var list)) return 0;
            m_Data.map.Remove(key);
            m_Data.count -= list.Count;
            return list.Count;
        }

        public bool ContainsKey(TKey key) => m_Data.map.ContainsKey(key);

        public int CountValuesForKey(TKey key) => m_Data.map.TryGetValue(key, out var list) ? list.Count : 0;

        public void Clear()
        {
            m_Data.map.Clear();
            m_Data.count = 0;
        }

        /// <summary>
        /// Values come back in the order they were added in this stub; Unity.Collections gives no
        /// such order.
        /// </summary>
        public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            it = new NativeParallelMultiHashMapIterator<TKey> { key = key, index = 0 };
            if (m_Data.map.TryGetValue(key, out var list) && list.Count > 0)
            {
                item = list[0];
                it.index = 1;
                return true;
            }

            item = default;
            return false;
        }

        public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            if (m_Data.map.TryGetValue(it.key, out var list) && it.index < list.Count)
            {
                item = list[it.index++];
                return true;
            }

            item = default;
            return false;
        }

        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            var r = new NativeArray<TKey>(m_Data.count, allocator);
            int i = 0;
            foreach (var kv in m_Data.map)
                foreach (var _ in kv.Value) r[i++] = kv.Key;
            return r;
        }

        /// <summary>
        /// Only this copy's reference is cleared here; other copies of the struct keep the same
        /// map.
        /// </summary>
        public void Dispose() => m_Data = null;
    }
}
