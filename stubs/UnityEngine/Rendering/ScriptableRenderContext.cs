// Stand-in for UnityEngine.Rendering.ScriptableRenderContext: the render context handed to render-pipeline callbacks (empty).
namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) { }
        public void Submit() { }
    }
}
