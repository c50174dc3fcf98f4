// Stand-in for UnityEngine.CursorMode.
namespace UnityEngine
{
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
}
