// Stand-in for UnityEngine.FrameTiming: one frame's CPU and GPU times in milliseconds.
namespace UnityEngine
{
    public struct FrameTiming
    {
        public double cpuFrameTime;
        public double gpuFrameTime;
    }
}
