// Stand-in for UnityEngine.AudioVelocityUpdateMode.
namespace UnityEngine
{
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }
}
