// Stand-in for UnityEngine.ParticleSystemStopAction.
namespace UnityEngine
{
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
}
