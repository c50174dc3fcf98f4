// Stand-in for UnityEngine.Rendering.RenderingThreadingMode.
namespace UnityEngine.Rendering
{
    public enum RenderingThreadingMode { Direct, SingleThreaded, MultiThreaded, LegacyJobified, NativeGraphicsJobs, NativeGraphicsJobsWithoutRenderThread, NativeGraphicsJobsSplitThreading }
}
