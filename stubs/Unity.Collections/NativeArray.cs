// Stand-in for Unity.Collections' NativeArray<T>: a view over a managed array (Dispose only drops the reference).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal T[] m_Array;
        internal int m_Offset;
        internal int m_Length;

        /// <summary>
        /// The allocator and options are ignored in this stub: memory is always zeroed, even for
        /// UninitializedMemory, unlike Unity.Collections.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Array = new T[length];
            m_Offset = 0;
            m_Length = length;
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            m_Array = (T[])array.Clone();
            m_Offset = 0;
            m_Length = array.Length;
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.ToArray(), allocator) { }

        internal NativeArray(T[] backing, int offset, int length)
        {
            m_Array = backing;
            m_Offset = offset;
            m_Length = length;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Array != null;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return m_Array[m_Offset + index];
            }
            readonly set
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                m_Array[m_Offset + index] = value;
            }
        }

        public ref T ElementAt(int index) => ref m_Array[m_Offset + index];

        /// <summary>
        /// Only this copy drops its reference here; other copies and sub-arrays still reach the
        /// managed array, whereas Unity.Collections frees the shared memory.
        /// </summary>
        public void Dispose() { m_Array = null; m_Length = 0; }

        public Unity.Jobs.JobHandle Dispose(Unity.Jobs.JobHandle inputDeps) { Dispose(); return inputDeps; }

        public T[] ToArray()
        {
            var r = new T[m_Length];
            if (m_Length > 0) Array.Copy(m_Array, m_Offset, r, 0, m_Length);
            return r;
        }

        public void CopyFrom(T[] array) => Array.Copy(array, 0, m_Array, m_Offset, m_Length);
        public void CopyFrom(NativeArray<T> array) => Array.Copy(array.m_Array, array.m_Offset, m_Array, m_Offset, m_Length);
        public void CopyTo(T[] array) => Array.Copy(m_Array, m_Offset, array, 0, m_Length);
        public void CopyTo(NativeArray<T> array) => Array.Copy(m_Array, m_Offset, array.m_Array, array.m_Offset, m_Length);

        public static void Copy(NativeArray<T> src, NativeArray<T> dst, int length) => Array.Copy(src.m_Array, src.m_Offset, dst.m_Array, dst.m_Offset, length);
        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length) => Array.Copy(src.m_Array, src.m_Offset + srcIndex, dst.m_Array, dst.m_Offset + dstIndex, length);
        public static void Copy(T[] src, NativeArray<T> dst, int length) => Array.Copy(src, 0, dst.m_Array, dst.m_Offset, length);
        public static void Copy(NativeArray<T> src, T[] dst, int length) => Array.Copy(src.m_Array, src.m_Offset, dst, 0, length);

        public NativeArray<T> GetSubArray(int start, int length) => new NativeArray<T>(m_Array, m_Offset + start, length);

        /// <summary>
        /// This stub returns a writable copy of the view, whereas Unity.Collections returns a
        /// separate ReadOnly type.
        /// </summary>
        public NativeArray<T> AsReadOnly() => this;

        /// <summary>The managed array and offset behind this view (for stand-ins that copy to GPU buffers).</summary>
        internal ArraySegment<T> AsSegment() => new ArraySegment<T>(m_Array ?? Array.Empty<T>(), m_Offset, m_Length);

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return m_Array[m_Offset + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => m_Array == other.m_Array && m_Offset == other.m_Offset && m_Length == other.m_Length;
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => m_Array == null ? 0 : m_Array.GetHashCode() ^ m_Offset;
        public static bool operator ==(NativeArray<T> a, NativeArray<T> b) => a.Equals(b);
        public static bool operator !=(NativeArray<T> a, NativeArray<T> b) => !a.Equals(b);
    }
}
