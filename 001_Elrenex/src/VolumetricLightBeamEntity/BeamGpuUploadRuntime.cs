/*
 * Static holder for the current GPU beam buffers and entity counts: code in the same assembly
 * publishes them with Set and resets them with Clear, while any code can read them.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity {

    public static class BeamGpuUploadRuntime {
        public static BeamGpuBuffers buffers { get; private set; }
        public static int activeEntityCount { get; private set; }
        public static int visibleEntityCount { get; private set; }
        public static int slotCapacity { get; private set; }

        internal static void Set(BeamGpuBuffers b, int activeCount, int visibleCount, int capacity) {
            buffers = b;
            activeEntityCount = activeCount;
            visibleEntityCount = visibleCount;
            slotCapacity = capacity;
        }

        /// <summary>
        /// Only nulls the buffer reference and zeroes the counts; it does not dispose the buffers.
        /// </summary>
        internal static void Clear() {
            buffers = null;
            activeEntityCount = 0;
            visibleEntityCount = 0;
            slotCapacity = 0;
        }
    }
}
