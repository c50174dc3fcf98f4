// Stand-in for UnityEngine.GUILayoutOption: a layout hint (width) for IMGUI controls.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(float width) { Width = width; }
        internal float Width { get; }
    }
}
