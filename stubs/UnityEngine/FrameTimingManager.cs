// Stand-in for UnityEngine.FrameTimingManager: reports the last frame's time as CPU time; no GPU timings.
namespace UnityEngine
{
    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }

        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings)
        {
            if (timings == null || timings.Length == 0 || numFrames == 0) return 0;
            timings[0] = new FrameTiming { cpuFrameTime = Time.unscaledDeltaTime * 1000.0, gpuFrameTime = 0.0 };
            return 1;
        }
    }
}
