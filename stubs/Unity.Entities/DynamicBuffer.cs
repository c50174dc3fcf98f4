// Stand-in for Unity.Entities' DynamicBuffer<T>: a resizable element list attached to an entity.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public struct DynamicBuffer<T> : IEnumerable<T> where T : unmanaged
    {
        internal BufferData<T> m_Data;

        internal DynamicBuffer(BufferData<T> data) { m_Data = data; }

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => m_Data.length == 0;

        public int Length
        {
            get => m_Data.length;
            set => ResizeUninitialized(value);
        }

        public int Capacity
        {
            get => m_Data.items.Length;
            set => m_Data.EnsureCapacity(value);
        }

        public T this[int index]
        {
            get { Check(index); return m_Data.items[index]; }
            readonly set { Check(index); m_Data.items[index] = value; }
        }

        private void Check(int index)
        {
            if ((uint)index >= (uint)m_Data.length) throw new IndexOutOfRangeException($"Index {index} is out of range in DynamicBuffer of '{m_Data.length}' Length.");
        }

        public ref T ElementAt(int index) { Check(index); return ref m_Data.items[index]; }

        public int Add(T elem)
        {
            m_Data.EnsureCapacity(m_Data.length + 1);
            m_Data.items[m_Data.length] = elem;
            return m_Data.length++;
        }

        public void AddRange(NativeArray<T> newElems)
        {
            for (int i = 0; i < newElems.Length; i++) Add(newElems[i]);
        }

        public void Insert(int index, T elem)
        {
            m_Data.EnsureCapacity(m_Data.length + 1);
            Array.Copy(m_Data.items, index, m_Data.items, index + 1, m_Data.length - index);
            m_Data.items[index] = elem;
            m_Data.length++;
        }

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

        public void RemoveRange(int index, int count)
        {
            Array.Copy(m_Data.items, index + count, m_Data.items, index, m_Data.length - index - count);
            m_Data.length -= count;
        }

        public void Clear() => m_Data.length = 0;

        /// <summary>
        /// New slots are always zeroed in this stub, including through the Length setter and
        /// through Resize whatever its options; Unity leaves them uninitialized unless ClearMemory
        /// is passed.
        /// </summary>
        public void ResizeUninitialized(int length)
        {
            m_Data.EnsureCapacity(length);
            if (length > m_Data.length) Array.Clear(m_Data.items, m_Data.length, length - m_Data.length);
            m_Data.length = length;
        }

        public void Resize(int length, NativeArrayOptions options) => ResizeUninitialized(length);

        public void EnsureCapacity(int length) => m_Data.EnsureCapacity(length);

        /// <summary>
        /// This stub's empty body never shrinks the backing array; Unity's TrimExcess reduces
        /// capacity to the current length.
        /// </summary>
        public void TrimExcess() { }

        public void CopyFrom(NativeArray<T> v)
        {
            ResizeUninitialized(v.Length);
            for (int i = 0; i < v.Length; i++) m_Data.items[i] = v[i];
        }

        public void CopyFrom(DynamicBuffer<T> v)
        {
            ResizeUninitialized(v.Length);
            Array.Copy(v.m_Data.items, m_Data.items, v.Length);
        }

        public void CopyFrom(T[] v)
        {
            ResizeUninitialized(v.Length);
            Array.Copy(v, m_Data.items, v.Length);
        }

        /// <summary>A view over the buffer's current elements; it stays valid until the buffer grows.</summary>
        public NativeArray<T> AsNativeArray() => new NativeArray<T>(m_Data.items, 0, m_Data.length);

        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            var r = new NativeArray<T>(m_Data.length, allocator);
            for (int i = 0; i < m_Data.length; i++) r[i] = m_Data.items[i];
            return r;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Data.length; i++) yield return m_Data.items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
