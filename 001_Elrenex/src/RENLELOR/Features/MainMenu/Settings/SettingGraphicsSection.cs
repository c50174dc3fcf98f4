/*
 * Binds a settings-menu section's dropdowns and FPS slider to the shared GraphicSettings object in
 * both directions. Setup fetches the settings from the injected GlobalSettingsManager and
 * subscribes to its change notices. It then fills each control's options, attaches listeners and
 * pushes the current values into the controls. UI listeners write the user's choices into
 * GraphicSettings. Each change notice re-runs UpdateUIFromSettings, which raises _isApplyingUi so
 * the listeners ignore the refresh. OnDestroy removes the subscription and the listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RENLELOR.Handler;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using TMPro;
using VContainer;

namespace RENLELOR.Features.MainMenu.Settings {
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingGraphicsSection : SettingSection {
        /// <summary>
        /// Dropdown index i maps to DisplayModes[i] and is labelled DisplayModeLabels[i], so both
        /// arrays must keep the same length and order.
        /// </summary>
        private static readonly FullScreenMode[] DisplayModes = new FullScreenMode[]
        {
            FullScreenMode.ExclusiveFullScreen,
            FullScreenMode.FullScreenWindow,
            FullScreenMode.Windowed
        };

        private static readonly string[] DisplayModeLabels = new string[]
        {
            "Fullscreen",
            "Borderless Fullscreen",
            "Windowed"
        };

        /// <summary>
        /// Whitelist in dropdown order, largest first; RebuildResolutionList keeps only the sizes
        /// the display actually reports.
        /// </summary>
        private static readonly (int width, int height)[] AllowedResolutionsOrdered = new[]
        {
            (3840, 2160),
            (2560, 1440),
            (1920, 1080),
            (1600, 1024),
            (1600, 900),
            (1280, 1024),
            (1280, 720),
            (1024, 768)
        };

        /// <summary>
        /// FPS mode dropdown indices; they must match the order of FpsModeLabels, and
        /// GetFpsModeIndex derives them from VSync and FPSLimit.
        /// </summary>
        private const int FpsModeVSync = 0;

        private const int FpsModeCapped = 1;
        private const int FpsModeUnlimited = 2;

        private static readonly string[] FpsModeLabels = new string[]
        {
            "VSync",
            "Capped",
            "Unlimited"
        };

        /// <summary>
        /// Slider range; FPS values are clamped into it whenever they pass between the slider and
        /// GraphicSettings.
        /// </summary>
        private const int FpsSliderMin = 60;
        private const int FpsSliderMax = 240;
        /// <summary>
        /// Per-option height used by ApplyResolutionDropdownTemplateHeight to size the list.
        /// </summary>
        private const float ResolutionDropdownItemHeight = 48f;
        /// <summary>Slack above actual option height (template padding, rounding, etc.).</summary>
        private const float ResolutionDropdownTemplateHeightSlack = 80f;

        /// <summary>
        /// Fill tint shown while the slider is not interactable, that is, outside Capped mode.
        /// </summary>
        private static readonly Color32 FpsSliderFillDisabledColor = new Color32(94, 94, 94, 54);

        [Header("Graphics UI Components")]
        [SerializeField] private TMP_Dropdown _displayModeDropdown;
        [SerializeField] private TMP_Dropdown _resolutionDropdown;
        [SerializeField] private TMP_Dropdown _antiAliasingDropdown;
        [SerializeField] private TMP_Dropdown _fpsModeDropdown;

        [Header("FPS limit (enabled only when FPS mode = Capped)")]
        [SerializeField] private Slider _fpsLimit;

        private GraphicSettings _graphicSettings;
        [Inject] private GlobalSettingsManager _globalSettingsManager;

        /// <summary>
        /// True while UpdateUIFromSettings pushes values into the controls; every change handler
        /// returns early while it is set, so a refresh never writes back into the settings.
        /// </summary>
        private bool _isApplyingUi;
        private Image _fpsSliderFillImage;
        private Color _fpsSliderFillColorDefault;
        /// <summary>
        /// Set only when a fill Image was found, and RefreshFpsLimitGroupState recolours the fill
        /// only then.
        /// </summary>
        private bool _fpsSliderFillCached;

        /// <summary>
        /// Resolutions backing the resolution dropdown, index for index with its options.
        /// </summary>
        private List<Resolution> _resolutionsOrdered = new List<Resolution>();

        /// <summary>
        /// Either null check returns before subscribing or registering listeners, so the controls
        /// then keep their prefab options and never react.
        /// </summary>
        public override void Setup() {
            if (_globalSettingsManager == null) {
                LogHelper.LogError("GlobalSettingsManager is not injected in SettingGraphicsSection.");

                return;
            }

            _graphicSettings = _globalSettingsManager.GetGraphicSettings();

            if (_graphicSettings == null) {
                LogHelper.LogError("GraphicSettings is null in GlobalSettingsManager.");

                return;
            }

            // Subscribing first means later changes refresh the controls; the first fill comes
            // from UpdateUIFromSettings at the end of InitializeUIComponents.
            _graphicSettings.Subscribe(OnGraphicSettingsChanged);
            InitializeUIComponents();
        }

        /// <summary>
        /// Each step checks for null, so this also works when Setup returned early.
        /// </summary>
        private void OnDestroy() {
            if (_graphicSettings != null) {
                _graphicSettings.Unsubscribe(OnGraphicSettingsChanged);
            }

            UnregisterListeners();
        }

        private void UnregisterListeners() {
            if (_displayModeDropdown != null) {
                _displayModeDropdown.onValueChanged.RemoveListener(OnDisplayModeChanged);
            }

            if (_resolutionDropdown != null) {
                _resolutionDropdown.onValueChanged.RemoveListener(OnResolutionChanged);
            }

            if (_antiAliasingDropdown != null) {
                _antiAliasingDropdown.onValueChanged.RemoveListener(OnAntiAliasingChanged);
            }

            if (_fpsModeDropdown != null) {
                _fpsModeDropdown.onValueChanged.RemoveListener(OnFpsModeChanged);
            }

            if (_fpsLimit != null) {
                _fpsLimit.onValueChanged.RemoveListener(OnFpsLimitSliderChanged);
            }
        }

        private void InitializeUIComponents() {
            RegisterDisplayModeDropdown();
            RegisterResolutionDropdown();
            RegisterAntiAliasingDropdown();
            RegisterFpsControls();
            // Runs last so every dropdown already holds its options before SetValueWithoutNotify
            // picks an index.
            UpdateUIFromSettings();
        }

        private void RegisterDisplayModeDropdown() {
            if (_displayModeDropdown == null) {
                return;
            }

            _displayModeDropdown.ClearOptions();
            _displayModeDropdown.AddOptions(new List<string>(DisplayModeLabels));
            SetupHapticFeedback(_displayModeDropdown.gameObject);
            _displayModeDropdown.onValueChanged.AddListener(OnDisplayModeChanged);
        }

        private void RegisterResolutionDropdown() {
            if (_resolutionDropdown == null) {
                return;
            }

            // The list is rebuilt before the labels are built, because label i must correspond to
            // _resolutionsOrdered[i] for OnResolutionChanged and FindResolutionIndex.
            RebuildResolutionList();
            _resolutionDropdown.ClearOptions();
            List<string> labels = _resolutionsOrdered
                .Select(r => $"{r.width} x {r.height}")
                .ToList();

            _resolutionDropdown.AddOptions(labels);
            // Called after AddOptions because the height is computed from the option count.
            ApplyResolutionDropdownTemplateHeight();
            SetupHapticFeedback(_resolutionDropdown.gameObject);
            _resolutionDropdown.onValueChanged.AddListener(OnResolutionChanged);
        }

        /// <summary>
        /// TMP derives dropdown list height only from <see cref="TMP_Dropdown.template"/> sizeDelta.y.
        /// Scale that height from option count so the list grows/shrinks with the number of allowed sizes (e.g. 8 → 10).
        /// </summary>
        private void ApplyResolutionDropdownTemplateHeight() {
            if (_resolutionDropdown == null || _resolutionDropdown.template == null) {
                return;
            }

            // Example: 8 options give 8 * 48 + 80 = 464; with no options the count is treated as
            // 1, giving 128.
            float desiredY = Mathf.Max(1, _resolutionDropdown.options.Count) * ResolutionDropdownItemHeight +
                             ResolutionDropdownTemplateHeightSlack;

            RectTransform template = _resolutionDropdown.template;
            template.sizeDelta = new Vector2(template.sizeDelta.x, desiredY);
        }

        private void RebuildResolutionList() {
            // Groups every reported mode by size and keeps the one with the highest refresh rate;
            // for example, 1920x1080 at 60 and 144 Hz becomes the single 144 Hz entry.
            Dictionary<(int w, int h), Resolution> byDimension = Screen.resolutions
                .GroupBy(r => (r.width, r.height))
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderByDescending(r => r.refreshRateRatio.value).First()
                );

            _resolutionsOrdered = new List<Resolution>();
            // Walks the whitelist rather than the display list, so dropdown order follows
            // AllowedResolutionsOrdered and sizes outside it are dropped.
            foreach ((int w, int h) in AllowedResolutionsOrdered) {
                if (byDimension.TryGetValue((w, h), out Resolution res)) {
                    _resolutionsOrdered.Add(res);
                }
            }

            // When the display reports none of the whitelisted sizes, the current resolution
            // becomes the only option, so the list is never empty.
            if (_resolutionsOrdered.Count == 0) {
                _resolutionsOrdered.Add(new Resolution {
                    width = Screen.currentResolution.width,
                    height = Screen.currentResolution.height,
                    refreshRateRatio = Screen.currentResolution.refreshRateRatio,
                });
            }
        }

        private void RegisterAntiAliasingDropdown() {
            if (_antiAliasingDropdown == null) {
                return;
            }

            _antiAliasingDropdown.ClearOptions();
            // Option i is stored as (AntiAliasingLevel)i by OnAntiAliasingChanged, so this order
            // must follow that enum's values.
            _antiAliasingDropdown.AddOptions(new List<string>
            {
                "Disable",
                "x2",
                "x4",
                "x8",
                "x16"
            });

            SetupHapticFeedback(_antiAliasingDropdown.gameObject);
            _antiAliasingDropdown.onValueChanged.AddListener(OnAntiAliasingChanged);
        }

        private void RegisterFpsControls() {
            if (_fpsModeDropdown != null) {
                _fpsModeDropdown.ClearOptions();
                _fpsModeDropdown.AddOptions(new List<string>(FpsModeLabels));
                SetupHapticFeedback(_fpsModeDropdown.gameObject);
                _fpsModeDropdown.onValueChanged.AddListener(OnFpsModeChanged);
            }

            if (_fpsLimit != null) {
                // Whole-number steps keep the slider on integer frame rates between 60 and 240.
                _fpsLimit.minValue = FpsSliderMin;
                _fpsLimit.maxValue = FpsSliderMax;
                _fpsLimit.wholeNumbers = true;
                SetupHapticFeedback(_fpsLimit.gameObject);
                _fpsLimit.onValueChanged.AddListener(OnFpsLimitSliderChanged);
                // Reads the fill colour while the slider is still in its prefab state, so
                // RefreshFpsLimitGroupState can restore it later.
                CacheFpsSliderFillDefault();
            }
        }

        /// <summary>
        /// Reuses an existing XRUIHapticFeedback or adds one, then overwrites its hover strength
        /// (0.5) and select strength (1).
        /// </summary>
        private void SetupHapticFeedback(GameObject targetGameObject) {
            if (targetGameObject == null) {
                return;
            }

            XRUIHapticFeedback haptic = targetGameObject.GetComponent<XRUIHapticFeedback>();
            if (haptic == null) {
                haptic = targetGameObject.AddComponent<XRUIHapticFeedback>();
            }

            haptic.OnHoverEnter = new HapticSettings {
                active = true,
                intensity = 0.5f,
            };
            haptic.OnSelectEnter = new HapticSettings {
                active = true,
                intensity = 1f,
            };
        }

        private void UpdateUIFromSettings() {
            if (_graphicSettings == null) {
                return;
            }

            // The finally block clears the flag even if a step throws, so the handlers are not
            // left muted.
            _isApplyingUi = true;
            try {
                if (_displayModeDropdown != null) {
                    _displayModeDropdown.SetValueWithoutNotify(GetDisplayModeUiIndex(_graphicSettings.FullScreenMode));
                }

                // Skipped when no resolutions are listed, since there would be no index to select.
                if (_resolutionDropdown != null && _resolutionsOrdered.Count > 0) {
                    int idx = FindResolutionIndex(_graphicSettings.ResolutionWidth, _graphicSettings.ResolutionHeight);
                    _resolutionDropdown.SetValueWithoutNotify(idx);
                }

                if (_antiAliasingDropdown != null) {
                    // The maximum index is the enum value count minus one; for example, a stored
                    // level past the last value is shown as the last option.
                    int maxAa = Enum.GetValues(typeof(AntiAliasingLevel)).Length - 1;
                    int aaIndex = Mathf.Clamp((int)_graphicSettings.AntiAliasing, 0, maxAa);
                    _antiAliasingDropdown.SetValueWithoutNotify(aaIndex);
                }

                if (_fpsModeDropdown != null) {
                    _fpsModeDropdown.SetValueWithoutNotify(GetFpsModeIndex());
                }

                if (_fpsLimit != null) {
                    int cap = GetSliderCapFromSettings();
                    _fpsLimit.SetValueWithoutNotify(cap);
                }

                // Runs inside the flag so the slider's enabled state and tint follow the VSync and
                // FPSLimit values just shown.
                RefreshFpsLimitGroupState();
            } finally {
                _isApplyingUi = false;
            }
        }

        /// <summary>
        /// Unlisted modes fall back: MaximizedWindow shows as Windowed (index 2), and any other
        /// mode shows as index 0.
        /// </summary>
        private static int GetDisplayModeUiIndex(FullScreenMode mode) {
            int i = Array.IndexOf(DisplayModes, mode);
            if (i >= 0) {
                return i;
            }

            if (mode == FullScreenMode.MaximizedWindow) {
                return Array.IndexOf(DisplayModes, FullScreenMode.Windowed);
            }

            return 0;
        }

        /// <summary>
        /// Returns an exact match first; otherwise it returns the smallest width-plus-height
        /// distance, and a tie keeps the earlier, larger entry. Example: for 1366x768, 1280x720
        /// scores 86 + 48 = 134 and 1024x768 scores 342, so 1280x720 is chosen.
        /// </summary>
        private int FindResolutionIndex(int width, int height) {
            for (int i = 0; i < _resolutionsOrdered.Count; i++) {
                Resolution r = _resolutionsOrdered[i];
                if (r.width == width && r.height == height) {
                    return i;
                }
            }

            int bestIndex = 0;
            int bestScore = int.MaxValue;
            for (int i = 0; i < _resolutionsOrdered.Count; i++) {
                Resolution r = _resolutionsOrdered[i];
                int score = Mathf.Abs(r.width - width) + Mathf.Abs(r.height - height);
                if (score < bestScore) {
                    bestScore = score;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// VSync wins whatever FPSLimit holds; a negative limit means Unlimited, and zero or above
        /// means Capped.
        /// </summary>
        private int GetFpsModeIndex() {
            if (_graphicSettings.VSync) {
                return FpsModeVSync;
            }

            if (_graphicSettings.FPSLimit < 0) {
                return FpsModeUnlimited;
            }

            return FpsModeCapped;
        }

        /// <summary>
        /// Must agree with GetFpsModeIndex returning FpsModeCapped.
        /// </summary>
        private bool IsCappedFpsMode() {
            return !_graphicSettings.VSync && _graphicSettings.FPSLimit >= 0;
        }

        /// <summary>
        /// A non-positive limit (0 or -1) puts the slider at 120; 30 shows as 60 and 300 shows as
        /// 240.
        /// </summary>
        private int GetSliderCapFromSettings() {
            if (_graphicSettings.FPSLimit > 0) {
                return Mathf.Clamp(_graphicSettings.FPSLimit, FpsSliderMin, FpsSliderMax);
            }

            return 120;
        }

        private void CacheFpsSliderFillDefault() {
            if (_fpsLimit == null || _fpsLimit.fillRect == null) {
                return;
            }

            _fpsSliderFillImage = _fpsLimit.fillRect.GetComponent<Image>();
            if (_fpsSliderFillImage == null) {
                return;
            }

            _fpsSliderFillColorDefault = _fpsSliderFillImage.color;
            _fpsSliderFillCached = true;
        }

        /// <summary>
        /// The slider is interactable only in Capped mode; otherwise its fill takes the grey
        /// disabled tint.
        /// </summary>
        private void RefreshFpsLimitGroupState() {
            bool capped = IsCappedFpsMode();

            if (_fpsLimit != null) {
                _fpsLimit.interactable = capped;
            }

            if (_fpsSliderFillCached && _fpsSliderFillImage != null) {
                _fpsSliderFillImage.color = capped ? _fpsSliderFillColorDefault : FpsSliderFillDisabledColor;
            }
        }

        private void OnDisplayModeChanged(int index) {
            if (_isApplyingUi || _graphicSettings == null) {
                return;
            }

            // The clamp keeps any out-of-range index from indexing past DisplayModes.
            index = Mathf.Clamp(index, 0, DisplayModes.Length - 1);
            _graphicSettings.FullScreenMode = DisplayModes[index];
        }

        private void OnResolutionChanged(int index) {
            if (_isApplyingUi || _graphicSettings == null) {
                return;
            }

            // Indexes outside the list are ignored rather than clamped, leaving the stored size
            // unchanged.
            if (index < 0 || index >= _resolutionsOrdered.Count) {
                return;
            }

            Resolution selected = _resolutionsOrdered[index];
            _graphicSettings.ResolutionWidth = selected.width;
            _graphicSettings.ResolutionHeight = selected.height;
        }

        private void OnAntiAliasingChanged(int index) {
            if (_isApplyingUi || _graphicSettings == null) {
                return;
            }

            int maxAa = Enum.GetValues(typeof(AntiAliasingLevel)).Length - 1;
            _graphicSettings.AntiAliasing = (AntiAliasingLevel)Mathf.Clamp(index, 0, maxAa);
        }

        private void OnFpsModeChanged(int index) {
            if (_isApplyingUi || _graphicSettings == null) {
                return;
            }

            switch (index) {
                case FpsModeVSync:
                    _graphicSettings.VSync = true;
                    break;
                case FpsModeCapped: {
                    _graphicSettings.VSync = false;
                    // Takes the existing positive limit if there is one, otherwise the slider's
                    // position, otherwise 120. Example: switching from Unlimited (FPSLimit -1)
                    // with the slider at 144 stores 144.
                    int cap = _graphicSettings.FPSLimit > 0
                        ? Mathf.Clamp(_graphicSettings.FPSLimit, FpsSliderMin, FpsSliderMax)
                        : _fpsLimit != null
                            ? Mathf.RoundToInt(_fpsLimit.value)
                            : 120;
                    cap = Mathf.Clamp(cap, FpsSliderMin, FpsSliderMax);
                    _graphicSettings.FPSLimit = cap;
                    if (_fpsLimit != null) {
                        // Set without notify so OnFpsLimitSliderChanged does not fire again for
                        // the same value.
                        _fpsLimit.SetValueWithoutNotify(cap);
                    }

                    break;
                }
                case FpsModeUnlimited:
                    _graphicSettings.VSync = false;
                    // -1 marks Unlimited; GetFpsModeIndex reads any negative limit back as
                    // FpsModeUnlimited.
                    _graphicSettings.FPSLimit = -1;
                    break;
            }

            // Updates the slider's enabled state and tint for the newly chosen mode.
            RefreshFpsLimitGroupState();
        }

        private void OnFpsLimitSliderChanged(float value) {
            if (_isApplyingUi || _graphicSettings == null) {
                return;
            }

            // Slider movement is ignored unless the mode is Capped, so VSync and Unlimited keep
            // their FPSLimit.
            if (!IsCappedFpsMode()) {
                return;
            }

            _graphicSettings.FPSLimit = Mathf.Clamp(Mathf.RoundToInt(value), FpsSliderMin, FpsSliderMax);
        }

        /// <summary>
        /// Any change from GraphicSettings, including ones made by this section's own handlers,
        /// redraws every control under the _isApplyingUi guard.
        /// </summary>
        private void OnGraphicSettingsChanged(GraphicSettings settings) {
            UpdateUIFromSettings();
        }
    }
}
