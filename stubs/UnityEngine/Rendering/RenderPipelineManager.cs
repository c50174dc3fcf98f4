// Stand-in for UnityEngine.Rendering.RenderPipelineManager: camera-rendering events (no camera renders, so they are never raised).
using System;

namespace UnityEngine.Rendering
{
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }
}
