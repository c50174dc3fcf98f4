// Stand-in for UnityEngine.Rendering.ReflectionProbeUsage (a renderer setting kept as a value).
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
}
