// Stand-in for UnityEngine.Rendering.CommandBuffer: a named, empty list of render commands.
using System;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = string.Empty;
        public int sizeInBytes => 0;

        public void Clear() { }
        public void Release() { }
        public void Dispose() => Release();
    }
}
