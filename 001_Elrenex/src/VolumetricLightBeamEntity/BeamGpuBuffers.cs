/*
 * Owns the GPU buffers for indirect instanced drawing of beams: a ring of three structured
 * instance-data buffers, one structured buffer of uint visible indices, and a ring of two
 * five-uint indirect-argument buffers. EnsureCapacity must run before the rest does anything; when
 * the current capacity is too small it releases everything and recreates all buffers at a
 * doubled-from-256 size, returning true only then so callers know every buffer reference changed.
 * The rotate methods advance the ring cursors so successive calls write different buffers, and in
 * the args ring the draw buffer is always the one written before the last rotation.
 * SetIndirectArgs uploads to the current args buffer, skipping the upload when all five values
 * equal the last ones written there.
 */
using System;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace VolumetricLightBeamEntity
{
    public sealed class BeamGpuBuffers : IDisposable
    {
        private const int InstanceDataBufferRingCount = 3;
        private const int IndirectArgsBufferRingCount = 2;
        /// <summary>
        /// Starting size for ResolveInstanceDataBufferCapacity, which doubles from here.
        /// </summary>
        private const int MinInstanceDataBufferCapacity = 256;

        private readonly ComputeBuffer[] m_InstanceDataBuffers = new ComputeBuffer[InstanceDataBufferRingCount];
        private readonly ComputeBuffer[] m_IndirectArgsBuffers = new ComputeBuffer[IndirectArgsBufferRingCount];
        /// <summary>
        /// Reused for every SetIndirectArgs upload, so no array is allocated per call.
        /// </summary>
        private readonly uint[] m_IndirectArgsScratch = new uint[5];

        private int m_InstanceDataBufferCursor;
        private int m_IndirectArgsBufferCursor;
        /// <summary>
        /// Copy of the five values last uploaded to indirectArgsBuffer; only compared while
        /// m_HasIndirectArgs is true.
        /// </summary>
        private uint m_LastIndexCountPerInstance;
        private uint m_LastInstanceCount;
        private uint m_LastStartIndexLocation;
        private uint m_LastBaseVertexLocation;
        private uint m_LastStartInstanceLocation;
        private bool m_HasIndirectArgs;

        public ComputeBuffer instanceDataBuffer { get; private set; }
        public ComputeBuffer visibleIndicesBuffer { get; private set; }
        public ComputeBuffer indirectArgsBuffer { get; private set; }
        public ComputeBuffer indirectArgsDrawBuffer { get; private set; }
        public int capacity { get; private set; }

        public bool EnsureCapacity(int requiredCapacity)
        {
            // Zero or negative requests become 1, so no buffer is created with zero elements.
            requiredCapacity = math.max(1, requiredCapacity);
            // Buffers never shrink; a smaller or equal request keeps them and reports no change.
            if (instanceDataBuffer != null && requiredCapacity <= capacity)
            {
                return false;
            }

            // Reallocation drops all old contents, so everything must be uploaded again after a
            // true return.
            Release();
            capacity = ResolveInstanceDataBufferCapacity(requiredCapacity);
            for (var i = 0; i < m_InstanceDataBuffers.Length; i++)
            {
                m_InstanceDataBuffers[i] = new ComputeBuffer(
                    capacity,
                    BeamInstanceDataGpu.StrideInBytes,
                    ComputeBufferType.Structured);
            }

            m_InstanceDataBufferCursor = 0;
            instanceDataBuffer = m_InstanceDataBuffers[m_InstanceDataBufferCursor];
            // One uint per instance slot, sized to the same capacity as the instance data.
            visibleIndicesBuffer = new ComputeBuffer(capacity, sizeof(uint), ComputeBufferType.Structured);

            for (var i = 0; i < m_IndirectArgsBuffers.Length; i++)
            {
                m_IndirectArgsBuffers[i] = new ComputeBuffer(
                    1,
                    5 * sizeof(uint),
                    ComputeBufferType.IndirectArguments);
                // Zero-filled so a draw from a buffer not yet written by SetIndirectArgs uses
                // all-zero counts.
                m_IndirectArgsBuffers[i].SetData(new uint[5]);
            }

            m_IndirectArgsBufferCursor = 0;
            indirectArgsBuffer = m_IndirectArgsBuffers[m_IndirectArgsBufferCursor];
            // With two entries this is the other buffer: cursor 0 gives draw buffer 1.
            indirectArgsDrawBuffer = m_IndirectArgsBuffers[(m_IndirectArgsBufferCursor + IndirectArgsBufferRingCount - 1) %
                                                            IndirectArgsBufferRingCount];
            // The new buffers hold zeros, so the cache is cleared to force the next
            // SetIndirectArgs to upload.
            m_HasIndirectArgs = false;
            return true;
        }

        private static int ResolveInstanceDataBufferCapacity(int requiredCapacity)
        {
            var capacity = MinInstanceDataBufferCapacity;
            // Example: a request of 300 doubles 256 to 512. The int.MaxValue / 2 guard stops
            // doubling at 2^30 before it can overflow, and the max below returns larger requests
            // unchanged.
            while (capacity < requiredCapacity && capacity < int.MaxValue / 2)
            {
                capacity *= 2;
            }

            return math.max(requiredCapacity, capacity);
        }

        public void RotateInstanceDataUploadBuffer()
        {
            // Only slot 0 is checked because all slots are created and released together; before
            // EnsureCapacity or after Release this does nothing.
            if (m_InstanceDataBuffers[0] == null)
            {
                return;
            }

            // Cycles 0, 1, 2, 0.
            m_InstanceDataBufferCursor = (m_InstanceDataBufferCursor + 1) % m_InstanceDataBuffers.Length;
            instanceDataBuffer = m_InstanceDataBuffers[m_InstanceDataBufferCursor];
        }

        public void RotateIndirectArgsBuffer()
        {
            if (m_IndirectArgsBuffers[0] == null)
            {
                return;
            }

            // The buffer written before this call becomes the draw buffer, and the write buffer
            // moves to the other one.
            m_IndirectArgsBufferCursor = (m_IndirectArgsBufferCursor + 1) % IndirectArgsBufferRingCount;
            indirectArgsBuffer = m_IndirectArgsBuffers[m_IndirectArgsBufferCursor];
            indirectArgsDrawBuffer = m_IndirectArgsBuffers[
                (m_IndirectArgsBufferCursor + IndirectArgsBufferRingCount - 1) % IndirectArgsBufferRingCount];
            // The new write buffer still holds values from two rotations ago, not the cached ones,
            // so the next SetIndirectArgs must upload.
            m_HasIndirectArgs = false;
        }

        public void SetIndirectArgs(
            uint indexCountPerInstance,
            uint instanceCount,
            uint startIndexLocation,
            uint baseVertexLocation,
            uint startInstanceLocation = 0)
        {
            if (indirectArgsBuffer == null)
            {
                return;
            }

            // Identical values are already in this buffer, so the SetData call is skipped.
            if (m_HasIndirectArgs &&
                m_LastIndexCountPerInstance == indexCountPerInstance &&
                m_LastInstanceCount == instanceCount &&
                m_LastStartIndexLocation == startIndexLocation &&
                m_LastBaseVertexLocation == baseVertexLocation &&
                m_LastStartInstanceLocation == startInstanceLocation)
            {
                return;
            }

            m_IndirectArgsScratch[0] = indexCountPerInstance;
            m_IndirectArgsScratch[1] = instanceCount;
            m_IndirectArgsScratch[2] = startIndexLocation;
            m_IndirectArgsScratch[3] = baseVertexLocation;
            m_IndirectArgsScratch[4] = startInstanceLocation;
            indirectArgsBuffer.SetData(m_IndirectArgsScratch);
            m_LastIndexCountPerInstance = indexCountPerInstance;
            m_LastInstanceCount = instanceCount;
            m_LastStartIndexLocation = startIndexLocation;
            m_LastBaseVertexLocation = baseVertexLocation;
            m_LastStartInstanceLocation = startInstanceLocation;
            m_HasIndirectArgs = true;
        }

        /// <summary>
        /// Clearing the flag alone forces the next upload; the zeroed fields are not compared while
        /// it is false.
        /// </summary>
        public void InvalidateIndirectArgsCache()
        {
            m_HasIndirectArgs = false;
            m_LastIndexCountPerInstance = 0;
            m_LastInstanceCount = 0;
            m_LastStartIndexLocation = 0;
            m_LastBaseVertexLocation = 0;
            m_LastStartInstanceLocation = 0;
        }

        /// <summary>
        /// Every buffer is null-checked, so a second call, or a call before EnsureCapacity, does
        /// nothing more.
        /// </summary>
        public void Release()
        {
            for (var i = 0; i < m_InstanceDataBuffers.Length; i++)
            {
                if (m_InstanceDataBuffers[i] != null)
                {
                    m_InstanceDataBuffers[i].Release();
                    m_InstanceDataBuffers[i] = null;
                }
            }

            instanceDataBuffer = null;
            if (visibleIndicesBuffer != null)
            {
                visibleIndicesBuffer.Release();
                visibleIndicesBuffer = null;
            }

            for (var i = 0; i < m_IndirectArgsBuffers.Length; i++)
            {
                if (m_IndirectArgsBuffers[i] != null)
                {
                    m_IndirectArgsBuffers[i].Release();
                    m_IndirectArgsBuffers[i] = null;
                }
            }

            indirectArgsBuffer = null;
            indirectArgsDrawBuffer = null;
            // With capacity 0 and null buffers, the next EnsureCapacity always reallocates.
            capacity = 0;
            m_InstanceDataBufferCursor = 0;
            m_IndirectArgsBufferCursor = 0;
            InvalidateIndirectArgsCache();
        }

        public void Dispose()
        {
            Release();
        }
    }
}
