/*
 * Holds the user's graphics choices in fields that Unity and Json.NET serialize. On each
 * notification while GlobalSettingsManager is enabled, its ApplyGraphicSettings pushes them to
 * Screen, QualitySettings and Application.targetFrameRate.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's display mode, resolution, anti-aliasing and frame rate. FPSLimit below 0 means
    /// unlimited; VSync wins over the limit.
    /// </summary>
    public class GraphicSettings : SettingsBase<GraphicSettings>
    {
        [SerializeField, JsonProperty] private FullScreenMode _fullScreenMode = FullScreenMode.FullScreenWindow;
        [SerializeField, JsonProperty] private int _resolutionWidth = 1920;
        [SerializeField, JsonProperty] private int _resolutionHeight = 1080;
        /// <summary>
        /// ApplyGraphicSettings turns this into 1 shifted left by the enum's integer value, and
        /// Disable into 0.
        /// </summary>
        [SerializeField, JsonProperty] private AntiAliasingLevel _antiAliasing = AntiAliasingLevel.X4;
        [SerializeField, JsonProperty] private bool _vSync = true;
        /// <summary>
        /// Has no effect while _vSync is true, because the target frame rate is then set to -1.
        /// </summary>
        [SerializeField, JsonProperty] private int _fpsLimit = 120;

        public FullScreenMode FullScreenMode { get => _fullScreenMode; set => Set(ref _fullScreenMode, value); }
        public int ResolutionWidth { get => _resolutionWidth; set => Set(ref _resolutionWidth, value); }
        public int ResolutionHeight { get => _resolutionHeight; set => Set(ref _resolutionHeight, value); }
        public AntiAliasingLevel AntiAliasing { get => _antiAliasing; set => Set(ref _antiAliasing, value); }
        public bool VSync { get => _vSync; set => Set(ref _vSync, value); }
        public int FPSLimit { get => _fpsLimit; set => Set(ref _fpsLimit, value); }
    }
}
