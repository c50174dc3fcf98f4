// Stand-in for UnityEngine.Screen: a fixed 1920x1080 window.
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Settable here, while Unity's Screen.width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode; }
        /// <summary>
        /// The preferred refresh rate is ignored.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate) => SetResolution(width, height, fullscreenMode);
    }
}
