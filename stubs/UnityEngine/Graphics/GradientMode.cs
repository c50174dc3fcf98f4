// Stand-in for UnityEngine.GradientMode.
namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1, PerceptualBlend = 2 }
}
