// Stand-in for UnityEngine.XR's XRDisplaySubsystem: a headset display, running only when a test says so.
namespace UnityEngine.XR
{
    public class XRDisplaySubsystem
    {
        public bool running { get; set; }
        public float foveatedRenderingLevel { get; set; }
        public float RefreshRate { get; set; } = 72f;

        public bool TryGetDisplayRefreshRate(out float refreshRate)
        {
            refreshRate = RefreshRate;
            return running;
        }
    }
}
