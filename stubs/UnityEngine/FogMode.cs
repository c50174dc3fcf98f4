// Stand-in for UnityEngine.FogMode.
namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
}
