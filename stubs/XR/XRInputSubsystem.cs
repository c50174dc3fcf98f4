// Stand-in for UnityEngine.XR's XRInputSubsystem: the tracking origin of the stand-in headset.
using System;

namespace UnityEngine.XR
{
    public class XRInputSubsystem
    {
        private TrackingOriginModeFlags _mode = TrackingOriginModeFlags.Device;

        public bool running { get; set; } = true;
        public event Action<XRInputSubsystem> trackingOriginUpdated;

        public TrackingOriginModeFlags GetTrackingOriginMode() => _mode;

        /// <summary>
        /// This accepts every mode, unlike Unity, which refuses modes the device lacks.
        /// </summary>
        public bool TrySetTrackingOriginMode(TrackingOriginModeFlags mode)
        {
            _mode = mode;
            trackingOriginUpdated?.Invoke(this);
            return true;
        }

        public bool TryRecenter()
        {
            trackingOriginUpdated?.Invoke(this);
            return true;
        }
    }
}
