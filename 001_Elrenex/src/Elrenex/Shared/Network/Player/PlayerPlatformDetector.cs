using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// Utility detect platform runtime – VR (Quest/HMD) hay Desktop.
    /// Dùng XRDisplaySubsystem để đáng tin cậy hơn kiểm tra ActiveInputDevice.
    /// </summary>
    public static class PlayerPlatformDetector
    {
        public enum Platform
        {
            VR,
            Desktop
        }

        /// <summary>
        /// Ghi đè thủ công giá trị platform (dùng trong Editor Play Mode để emulate).
        /// null = auto-detect bình thường.
        /// </summary>
        public static Platform? ForcedPlatform { get; set; } = null;

        /// <summary>
        /// Detect platform lúc runtime sử dụng XRDisplaySubsystem.
        /// Đáng tin cậy hơn ActiveInputDevice vì không phụ thuộc timing frame đầu.
        /// </summary>
        public static Platform Detect()
        {
            // A forced value always wins over detection, including in builds if anything sets it.
            if (ForcedPlatform.HasValue)
                return ForcedPlatform.Value;

            var displaySubsystems = new List<XRDisplaySubsystem>();
            SubsystemManager.GetInstances(displaySubsystems);

            foreach (var display in displaySubsystems)
            {
                // Any running XR display means headset mode; with no display subsystem or none
                // running, the result is desktop.
                if (display.running)
                    return Platform.VR;
            }

            return Platform.Desktop;
        }

        /// <summary>True nếu đang chạy trên VR headset.</summary>
        public static bool IsVR() => Detect() == Platform.VR;

        /// <summary>True nếu đang chạy trên Desktop.</summary>
        public static bool IsDesktop() => Detect() == Platform.Desktop;
    }
}
