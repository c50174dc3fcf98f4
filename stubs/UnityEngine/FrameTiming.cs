// Stand-in for UnityEngine.FrameTiming: values only.
namespace UnityEngine
{
    /// <summary>
    /// Unity's FrameTiming has more fields.
    /// </summary>
    public struct FrameTiming
    {
        public double cpuFrameTime;
        public double cpuMainThreadFrameTime;
        public double cpuRenderThreadFrameTime;
        public double gpuFrameTime;
        public ulong frameStartTimestamp;
    }
}
