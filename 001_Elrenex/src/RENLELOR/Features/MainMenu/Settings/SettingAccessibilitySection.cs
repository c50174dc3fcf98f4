/*
 * Connects the shared accessibility settings from GlobalSettingsManager, in both directions, to
 * haptic toggles with intensity sliders and to brightness, bloom and text-size sliders. Awake
 * fetches the settings object and subscribes to its changes, Start copies the current values into
 * the controls and only then attaches listeners, and OnDestroy unsubscribes. Each control's
 * listener writes its value into the matching settings property. Each change the settings object
 * reports runs UpdateUIFromSettings, which copies every value back onto the controls. Every
 * control also gets an XRUIHapticFeedback component set up for hover and select.
 */
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using RENLELOR.Handler;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingAccessibilitySection : SettingSection
    {
        // Dependency Injection
        [Inject] private GlobalSettingsManager _globalSettingsManager;

        // Haptic Feedback UI Components
        [Header("Haptic Feedback UI Components")]
        [SerializeField] private Toggle _uiHapticToggle;
        [SerializeField] private Slider _uiHapticSlider;
        [SerializeField] private TextMeshProUGUI uiHapticTxt;

        [SerializeField] private Toggle _gameEventsHapticToggle;
        [SerializeField] private Slider _gameEventsHapticSlider;
        [SerializeField] private TextMeshProUGUI _gameEventsHapticTxt;

        [SerializeField] private Toggle _avatarInteractionHapticToggle;
        [SerializeField] private Slider _avatarInteractionHapticSlider;

        [SerializeField] private Toggle _interactionsHapticToggle;
        [SerializeField] private Slider _interactionsHapticSlider;

        [SerializeField] private Toggle _notificationHapticToggle;
        [SerializeField] private Slider _notificationHapticSlider;

        // Display UI Components
        [Header("Display UI Components")]
        [SerializeField] private Slider _screenBrightnessSlider;
        [SerializeField] private Slider _bloomIntensitySlider;
        [SerializeField] private Slider _textSizeSlider;

        /// <summary>
        /// The shared settings object. It stays null when Awake returns early, which is why
        /// OnDestroy checks it before unsubscribing.
        /// </summary>
        private AccessibilitySettings _accessibilitySettings;
    
        private void Awake()
        {
            // Get AccessibilitySettings from GlobalSettingsManager
            if (_globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingAccessibilitySheet.");
                return;
            }

            _accessibilitySettings = _globalSettingsManager.GetAccessibilitySettings();
            if (_accessibilitySettings == null)
            {
                LogHelper.LogError("AccessibilitySettings is null in GlobalSettingsManager.");
                return;
            }

            // Subscribe to settings changes
            _accessibilitySettings.Subscribe(OnAccessibilitySettingsChanged);
        }
    
        private void Start()
        {
            // Runs after Awake has fetched the settings, so the controls read an already loaded
            // settings object.
            InitializeUIComponents();
        }
    
        private void OnDestroy()
        {
            // Unsubscribe from settings changes
            if (_accessibilitySettings != null)
            {
                _accessibilitySettings.Unsubscribe(OnAccessibilitySettingsChanged);
            }
        }

        private void InitializeUIComponents()
        {
            // Update UI with current settings
            UpdateUIFromSettings();

            // Setup event listeners

            // UI Haptic
            SetupHapticToggleAndSlider(_uiHapticToggle, _uiHapticSlider,
                (value) => _accessibilitySettings.UIHapticEnabled = value,
                (value) => _accessibilitySettings.UIHapticIntensity = value, uiHapticTxt);
            // Game Events Haptic
            SetupHapticToggleAndSlider(_gameEventsHapticToggle, _gameEventsHapticSlider,
                (value) => _accessibilitySettings.GameEventsHapticEnabled = value,
                (value) => _accessibilitySettings.GameEventsHapticIntensity = value, _gameEventsHapticTxt);
            // Avatar Interactions Haptic
            SetupHapticToggleAndSlider(_avatarInteractionHapticToggle, _avatarInteractionHapticSlider,
                (value) => _accessibilitySettings.AvatarInteractionHapticEnabled = value,
                (value) => _accessibilitySettings.AvatarInteractionHapticIntensity = value);
            // Interactions Haptic
            SetupHapticToggleAndSlider(_interactionsHapticToggle, _interactionsHapticSlider,
                (value) => _accessibilitySettings.InteractionsHapticEnabled = value,
                (value) => _accessibilitySettings.InteractionsHapticIntensity = value);
            // Notification Haptic
            SetupHapticToggleAndSlider(_notificationHapticToggle, _notificationHapticSlider,
                (value) => _accessibilitySettings.NotificationHapticEnabled = value,
                (value) => _accessibilitySettings.NotificationHapticIntensity = value);

            // Screen Brightness slider
            if (_screenBrightnessSlider != null)
            {
                // The settings hold these values as fractions, so each display slider spans 0 to
                // 1, like the haptic sliders.
                _screenBrightnessSlider.minValue = 0f;
                _screenBrightnessSlider.maxValue = 1f;
                SetupHapticFeedback(_screenBrightnessSlider.gameObject);
                _screenBrightnessSlider.onValueChanged.AddListener((value) =>
                {
                    _accessibilitySettings.ScreenBrightness = value;
                });
            }

            // Bloom Intensity slider
            if (_bloomIntensitySlider != null)
            {
                _bloomIntensitySlider.minValue = 0f;
                _bloomIntensitySlider.maxValue = 1f;
                SetupHapticFeedback(_bloomIntensitySlider.gameObject);
                _bloomIntensitySlider.onValueChanged.AddListener((value) =>
                {
                    _accessibilitySettings.BloomIntensity = value;
                });
            }

            // Text Size slider
            if (_textSizeSlider != null)
            {
                _textSizeSlider.minValue = 0f;
                _textSizeSlider.maxValue = 1f;
                SetupHapticFeedback(_textSizeSlider.gameObject);
                _textSizeSlider.onValueChanged.AddListener((value) => { _accessibilitySettings.TextSize = value; });
            }
        }

        /// <summary>
        /// Wires one haptic pair. The toggle forwards its state to onToggleChanged and shows or
        /// hides the slider. The slider forwards its value to onSliderChanged and writes it as a
        /// whole percent to the optional label. The two delegates are invoked with null-conditional
        /// calls.
        /// </summary>
        private void SetupHapticToggleAndSlider(Toggle toggle, Slider slider, System.Action<bool> onToggleChanged,
            System.Action<float> onSliderChanged, TextMeshProUGUI textMeshProUGUI = null)
        {
            if (toggle != null)
            {
                SetupHapticFeedback(toggle.gameObject);
                toggle.onValueChanged.AddListener((value) =>
                {
                    onToggleChanged?.Invoke(value);
                    // The toggle drives the slider's active state here, while UpdateUIFromSettings
                    // separately drives the slider's interactable flag from the same toggle.
                    if (slider != null) slider.gameObject.SetActive(value);
                });
            }

            if (slider != null)
            {
                slider.minValue = 0f;
                slider.maxValue = 1f;
                // Initial visibility follows the toggle, whose isOn was already set from the
                // settings in UpdateUIFromSettings.
                slider.gameObject.SetActive(toggle.isOn);
                SetupHapticFeedback(slider.gameObject);
                slider.onValueChanged.AddListener((value) =>
                {
                    onSliderChanged?.Invoke(value);
                    // Percent text: a value of 0.347 becomes 34.7 and prints as "35", because F0
                    // rounds to a whole number.
                    if (textMeshProUGUI != null)
                        textMeshProUGUI.text = (value * 100).ToString("F0");
                });
            }
        }

        /// <summary>
        /// Makes sure the object has an XRUIHapticFeedback, reusing one that already exists. It
        /// then sets hover to active at intensity 0.5 and select to active at intensity 1. Calling
        /// it again only replaces these two settings and adds no second component.
        /// </summary>
        private void SetupHapticFeedback(GameObject targetGameObject)
        {
            if (targetGameObject == null) return;

            // Add XRUIHapticFeedback component if not exists
            var hapticFeedback = targetGameObject.GetComponent<XRUIHapticFeedback>();
            if (hapticFeedback == null) hapticFeedback = targetGameObject.AddComponent<XRUIHapticFeedback>();

            // Set haptic feedback settings
            hapticFeedback.OnHoverEnter = new HapticSettings
            {
                active = true,
                intensity = 0.5f
            };

            hapticFeedback.OnSelectEnter = new HapticSettings
            {
                active = true,
                intensity = 1f
            };
        }

        /// <summary>
        /// Copies every settings value onto its control and skips null controls. Once Start has
        /// attached listeners, an assignment that changes a toggle or slider fires its
        /// onValueChanged. The listener then writes the same value back into the settings and, for
        /// toggles, also shows or hides the slider.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            // Update UI Haptic components
            if (_uiHapticToggle != null)
            {
                _uiHapticToggle.isOn = _accessibilitySettings.UIHapticEnabled;
            }

            if (_uiHapticSlider != null)
            {
                _uiHapticSlider.value = _accessibilitySettings.UIHapticIntensity;
                // The label is refreshed here because the slider's listener runs only when the
                // value actually changes.
                if (uiHapticTxt != null) uiHapticTxt.text = (_uiHapticSlider.value * 100).ToString("F0");
                // The slider is interactable only when its toggle exists and is on; with no toggle
                // assigned it stays disabled.
                _uiHapticSlider.interactable = _uiHapticToggle != null && _uiHapticToggle.isOn;
            }

            // Update Game Events Haptic components
            if (_gameEventsHapticToggle != null)
            {
                _gameEventsHapticToggle.isOn = _accessibilitySettings.GameEventsHapticEnabled;
            }

            if (_gameEventsHapticSlider != null)
            {
                _gameEventsHapticSlider.value = _accessibilitySettings.GameEventsHapticIntensity;
                if (_gameEventsHapticTxt != null)
                    _gameEventsHapticTxt.text = (_gameEventsHapticSlider.value * 100).ToString("F0");
                _gameEventsHapticSlider.interactable =
                    _gameEventsHapticToggle != null && _gameEventsHapticToggle.isOn;
            }

            // Update Avatar Interaction Haptic components
            if (_avatarInteractionHapticToggle != null)
            {
                _avatarInteractionHapticToggle.isOn = _accessibilitySettings.AvatarInteractionHapticEnabled;
            }

            if (_avatarInteractionHapticSlider != null)
            {
                _avatarInteractionHapticSlider.value = _accessibilitySettings.AvatarInteractionHapticIntensity;
                _avatarInteractionHapticSlider.interactable =
                    _avatarInteractionHapticToggle != null && _avatarInteractionHapticToggle.isOn;
            }

            // Update Interactions Haptic components
            if (_interactionsHapticToggle != null)
            {
                _interactionsHapticToggle.isOn = _accessibilitySettings.InteractionsHapticEnabled;
            }

            if (_interactionsHapticSlider != null)
            {
                _interactionsHapticSlider.value = _accessibilitySettings.InteractionsHapticIntensity;
                _interactionsHapticSlider.interactable =
                    _interactionsHapticToggle != null && _interactionsHapticToggle.isOn;
            }

            // Update Notification Haptic components
            if (_notificationHapticToggle != null)
            {
                _notificationHapticToggle.isOn = _accessibilitySettings.NotificationHapticEnabled;
            }

            if (_notificationHapticSlider != null)
            {
                _notificationHapticSlider.value = _accessibilitySettings.NotificationHapticIntensity;
                _notificationHapticSlider.interactable =
                    _notificationHapticToggle != null && _notificationHapticToggle.isOn;
            }

            // Update Display Settings
            if (_screenBrightnessSlider != null)
            {
                _screenBrightnessSlider.value = _accessibilitySettings.ScreenBrightness;
            }

            if (_bloomIntensitySlider != null)
            {
                _bloomIntensitySlider.value = _accessibilitySettings.BloomIntensity;
            }

            if (_textSizeSlider != null)
            {
                _textSizeSlider.value = _accessibilitySettings.TextSize;
            }
        }

        /// <summary>
        /// The argument is ignored, and the refresh reads from the stored _accessibilitySettings
        /// instead.
        /// </summary>
        private void OnAccessibilitySettingsChanged(AccessibilitySettings settings)
        {
            UpdateUIFromSettings();
        }

        /// <summary>
        /// Returns the shared instance fetched in Awake, or null if Awake could not get it.
        /// </summary>
        public AccessibilitySettings GetAccessibilitySettings()
        {
            return _accessibilitySettings;
        }

        /// <summary>
        /// Has nothing to do, because this section sets itself up in Awake and Start.
        /// </summary>
        public override void Setup()
        {
        }
    }
}
