// Stand-in for UnityEngine.XR's XRSettings: XR is off on this machine unless a test turns it on.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive { get; set; }
        public static string loadedDeviceName { get; set; } = "";
        public static int eyeTextureHeight { get; set; } = 1080;
        public static int eyeTextureWidth { get; set; } = 1080;
    }
}
