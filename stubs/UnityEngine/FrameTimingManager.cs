// Stand-in for UnityEngine.FrameTimingManager: the CPU time of the last frame from the stand-in's clock; no GPU time.
namespace UnityEngine
{
    public static class FrameTimingManager
    {
        static FrameTiming s_Last;
        public static bool IsFeatureEnabled() => true;
        public static void CaptureFrameTimings() => s_Last = new FrameTiming { cpuFrameTime = Time.unscaledDeltaTime * 1000.0, cpuMainThreadFrameTime = Time.unscaledDeltaTime * 1000.0 };
        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings)
        {
            if (numFrames == 0 || timings == null || timings.Length == 0 || Time.frameCount == 0) return 0;
            timings[0] = s_Last;
            return 1;
        }
    }
}
