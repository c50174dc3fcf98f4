// Stand-in for UnityEngine.XR's HapticCapabilities: what a device's haptics support.
namespace UnityEngine.XR
{
    public struct HapticCapabilities
    {
        public uint numChannels { get; set; }
        public bool supportsImpulse { get; set; }
        public bool supportsBuffer { get; set; }
    }
}
