// Stand-in for UnityEngine.RigidbodyInterpolation.
namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
}
