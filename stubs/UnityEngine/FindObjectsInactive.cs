// Stand-in for UnityEngine.FindObjectsInactive.
namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
}
