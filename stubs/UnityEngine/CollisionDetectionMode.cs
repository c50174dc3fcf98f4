// Stand-in for UnityEngine.CollisionDetectionMode.
namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
}
