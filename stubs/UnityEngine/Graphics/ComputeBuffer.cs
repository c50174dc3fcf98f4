// Stand-in for UnityEngine.ComputeBuffer: a buffer kept in memory (no GPU).
using System;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        Array m_Data;
        public int count { get; }
        public int stride { get; }
        public string name { get; set; }
        public ComputeBuffer(int count, int stride) { this.count = count; this.stride = stride; }
        public ComputeBuffer(int count, int stride, ComputeBufferType type) : this(count, stride) { }
        public bool IsValid() => m_Data != null || count > 0;
        public void SetData(Array data) { m_Data = (Array)data.Clone(); }
        /// <summary>
        /// Replaces the whole buffer with a copy of data and ignores both start indices and count,
        /// unlike Unity, which copies count elements at those offsets.
        /// </summary>
        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count) { m_Data = (Array)data.Clone(); }
        public void GetData(Array data) { if (m_Data != null) Array.Copy(m_Data, data, Math.Min(m_Data.Length, data.Length)); }
        public void Release() { m_Data = null; }
        public void Dispose() => Release();
        public void SetData<T>(Unity.Collections.NativeArray<T> data) where T : struct { m_Data = data.ToArray(); }
        public void SetData<T>(Unity.Collections.NativeArray<T> data, int nativeBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            if (m_Data == null || m_Data.Length < this.count) { var all = new T[this.count]; if (m_Data is T[] old) Array.Copy(old, all, Math.Min(old.Length, all.Length)); m_Data = all; }
            Array.Copy(data.ToArray(), nativeBufferStartIndex, m_Data, computeBufferStartIndex, count);
        }
    }
}
