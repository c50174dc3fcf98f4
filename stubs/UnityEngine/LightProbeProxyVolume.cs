// Stand-in for UnityEngine.LightProbeProxyVolume: a component type only (no light probes here).
namespace UnityEngine
{
    public class LightProbeProxyVolume : Behaviour
    {
    }
}
