// Stand-in for Unity.Collections' NativeList<T>: a growable list over a managed array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        private sealed class Data
        {
            public T[] items;
            public int length;
        }

        private Data m_Data;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_Data = new Data { items = new T[Math.Max(1, initialCapacity)], length = 0 };
        }

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => m_Data == null || m_Data.length == 0;

        public int Length
        {
            get => m_Data.length;
            set => Resize(value, NativeArrayOptions.ClearMemory);
        }

        public int Capacity
        {
            get => m_Data.items.Length;
            set { if (value > m_Data.items.Length) Array.Resize(ref m_Data.items, value); }
        }

        public T this[int index]
        {
            get { Check(index); return m_Data.items[index]; }
            readonly set { Check(index); m_Data.items[index] = value; }
        }

        private void Check(int index)
        {
            if ((uint)index >= (uint)m_Data.length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{m_Data.length}' Length.");
        }

        public ref T ElementAt(int index) { Check(index); return ref m_Data.items[index]; }

        public void Add(in T value)
        {
            if (m_Data.length == m_Data.items.Length) Array.Resize(ref m_Data.items, m_Data.items.Length * 2);
            m_Data.items[m_Data.length++] = value;
        }

        /// <summary>
        /// In this stub the list grows when full, instead of requiring free capacity.
        /// </summary>
        public void AddNoResize(T value) => Add(value);

        public void AddRange(NativeArray<T> array)
        {
            for (int i = 0; i < array.Length; i++) Add(array[i]);
        }

        public void Clear() => m_Data.length = 0;

        public void RemoveAt(int index)
        {
            Check(index);
            Array.Copy(m_Data.items, index + 1, m_Data.items, index, m_Data.length - index - 1);
            m_Data.length--;
        }

        public void RemoveAtSwapBack(int index)
        {
            Check(index);
            m_Data.items[index] = m_Data.items[m_Data.length - 1];
            m_Data.length--;
        }

        public void Resize(int length, NativeArrayOptions options)
        {
            if (length > m_Data.items.Length) Array.Resize(ref m_Data.items, Math.Max(length, m_Data.items.Length * 2));
            if (length > m_Data.length) Array.Clear(m_Data.items, m_Data.length, length - m_Data.length);
            m_Data.length = length;
        }

        /// <summary>
        /// Resize ignores its options, so new items are still zeroed here, unlike
        /// Unity.Collections.
        /// </summary>
        public void ResizeUninitialized(int length) => Resize(length, NativeArrayOptions.UninitializedMemory);

        public void SetCapacity(int capacity) => Capacity = capacity;

        /// <summary>A view over the list's current items; it stays valid until the list grows.</summary>
        public NativeArray<T> AsArray() => new NativeArray<T>(m_Data.items, 0, m_Data.length);

        /// <summary>
        /// The length is fixed when this is called in this stub, whereas a deferred array in
        /// Unity.Collections takes the list's length when the job runs.
        /// </summary>
        public NativeArray<T> AsDeferredJobArray() => AsArray();

        public NativeArray<T> ToArray(Allocator allocator)
        {
            var r = new NativeArray<T>(m_Data.length, allocator);
            Array.Copy(m_Data.items, r.m_Array, m_Data.length);
            return r;
        }

        /// <summary>
        /// Only this copy loses its data here; other copies of the struct still reach the same
        /// items.
        /// </summary>
        public void Dispose() => m_Data = null;

        public Unity.Jobs.JobHandle Dispose(Unity.Jobs.JobHandle inputDeps) { Dispose(); return inputDeps; }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Data.length; i++) yield return m_Data.items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator NativeArray<T>(NativeList<T> list) => list.AsArray();
    }
}
