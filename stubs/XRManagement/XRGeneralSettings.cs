// Stand-in for XR Management's XRGeneralSettings: no XR loader is set up on this machine.
namespace UnityEngine.XR.Management
{
    public class XRGeneralSettings
    {
        public static XRGeneralSettings Instance { get; set; }
        public XRManagerSettings Manager { get; set; }
    }
}
