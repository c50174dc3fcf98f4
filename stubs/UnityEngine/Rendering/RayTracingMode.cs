// Stand-in for UnityEngine.Rendering.RayTracingMode (a renderer setting kept as a value).
namespace UnityEngine.Rendering
{
    public enum RayTracingMode { Off = 0, Static = 1, DynamicTransform = 2, DynamicGeometry = 3 }
}
