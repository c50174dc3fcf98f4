/*
 * Holds one structured buffer of BeamRenderInstanceGpu entries that grows to the exact requested
 * size. A static holder publishes the current buffer object together with its active entity count
 * for other code to read.
 */
using System;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.Rendering;

namespace VolumetricLightBeamEntity
{
    public sealed class BeamRenderInstanceBuffers : IDisposable
    {
        public ComputeBuffer instanceBuffer { get; private set; }
        public int capacity { get; private set; }

        public void EnsureCapacity(int requiredCapacity)
        {
            // Zero or negative requests become 1. Unlike BeamGpuBuffers, capacity is the request
            // itself with no doubling, and the buffer never shrinks.
            requiredCapacity = math.max(1, requiredCapacity);
            if (instanceBuffer != null && requiredCapacity <= capacity)
            {
                return;
            }

            // Growing discards the old buffer and its contents.
            Release();
            capacity = requiredCapacity;
            instanceBuffer = new ComputeBuffer(
                capacity,
                BeamRenderInstanceGpu.StrideInBytes,
                ComputeBufferType.Structured);
        }

        public void Release()
        {
            if (instanceBuffer != null)
            {
                instanceBuffer.Release();
                instanceBuffer = null;
            }

            capacity = 0;
        }

        public void Dispose()
        {
            Release();
        }
    }

    public static class BeamRenderInstanceUploadRuntime
    {
        public static BeamRenderInstanceBuffers buffers { get; private set; }
        public static int activeEntityCount { get; private set; }

        /// <summary>
        /// Buffers and count are replaced together, so readers see a matching pair; Clear publishes
        /// null with a count of 0.
        /// </summary>
        internal static void Set(BeamRenderInstanceBuffers b, int activeCount)
        {
            buffers = b;
            activeEntityCount = activeCount;
        }

        internal static void Clear()
        {
            buffers = null;
            activeEntityCount = 0;
        }
    }
}
