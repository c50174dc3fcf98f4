// Stand-in for UnityEngine.Rendering.ScriptableRenderContext: the context a render callback is given; nothing is drawn.
namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
        public void Submit() { }
    }
}
