// Stand-in for Unity's AsyncGPUReadback: there is no GPU, so a read-back request completes at once with an error.
using System;

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest(true);
            callback?.Invoke(request);
            return request;
        }
    }
}
