// Stand-in for Unity's AsyncGPUReadbackRequest: a finished read-back that carries no data.
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal AsyncGPUReadbackRequest(bool hasError)
        {
            this.hasError = hasError;
        }

        public bool hasError { get; }
        public bool done => true;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(0, Allocator.Temp);
    }
}
