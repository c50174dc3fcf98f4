// Stand-in for UnityEngine.FindObjectsSortMode.
namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
}
