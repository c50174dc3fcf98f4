// Stand-in for UnityEngine.SystemInfo: the machine's values where .NET has them, plain ones otherwise.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        /// <summary>
        /// A new random value each run, where Unity gives one that stays the same on a device.
        /// </summary>
        public static string deviceUniqueIdentifier { get; } = Guid.NewGuid().ToString("N");
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Linux;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "CPU";
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string graphicsDeviceVersion => "";
        public static int graphicsShaderLevel => 50;
        public static bool supportsInstancing => true;
        public static bool supportsComputeShaders => true;
        public static int maxTextureSize => 16384;
        /// <summary>
        /// True for every format, where Unity answers for the actual graphics device.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsVibration => false;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
        public static float batteryLevel => -1f;
        public static Rendering.RenderingThreadingMode renderingThreadingMode => Rendering.RenderingThreadingMode.MultiThreaded;
        public static bool supportsAsyncGPUReadback => false;
        public static Rendering.FoveatedRenderingCaps foveatedRenderingCaps => Rendering.FoveatedRenderingCaps.None;
    }
}
