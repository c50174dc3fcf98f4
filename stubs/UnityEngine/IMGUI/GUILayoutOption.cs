// Stand-in for UnityEngine.GUILayoutOption: an opaque layout option.
namespace UnityEngine
{
    public sealed class GUILayoutOption { }
}
