// Stand-in for XR Management's XRManagerSettings: holds the active loader.
namespace UnityEngine.XR.Management
{
    public class XRManagerSettings
    {
        public XRLoader activeLoader { get; set; }
    }
}
