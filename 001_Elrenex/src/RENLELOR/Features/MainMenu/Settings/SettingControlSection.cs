/*
 * Connects the control part of the settings menu to the shared ControlSettings object from the
 * injected GlobalSettingsManager. Awake fetches the settings and subscribes for changes. Start
 * sets the sensitivity range, fills the controls from the settings and only then attaches
 * listeners. OnDestroy drops the subscription. Each user change is written straight into
 * ControlSettings, and each change it reports refreshes every control, so the UI and the settings
 * stay in step both ways. Dropdown indices are cast directly to the matching mode enums, and
 * unassigned controls are skipped.
 */
using System;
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
    /// <summary>
    /// Manages the Control section of the settings menu.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingControlSection : SettingSection
    {
        // Settings UI components
        [Header("Controls UI Components")]
        [SerializeField] private TMP_Dropdown _controllerSettingsDropdown;
        [SerializeField] private TMP_Dropdown _keyboardDropdown;
        [SerializeField] private TMP_Dropdown _mouseDropdown;
        [SerializeField] private TMP_Dropdown _gamepadDropdown;
        [Header("Mouse Sensitivity")]
        [SerializeField] private Slider _mouseSensitivitySlider;
        [Header("Invert Mouse Look")]
        [SerializeField] private Toggle _invertMouseLookToggle;
        [Header("Hold Q Teleport")]
        [SerializeField] private Toggle enableTeleportToggle;
        
        /// <summary>
        /// Null until Awake succeeds; OnDestroy only unsubscribes when it was set.
        /// </summary>
        private ControlSettings _controlSettings;

        /// <summary>
        /// Supplied by dependency injection. Awake logs an error and stops early when it is
        /// missing.
        /// </summary>
        [Inject] 
        private readonly GlobalSettingsManager _globalSettingsManager;

        private void Awake()
        {
            if (_globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingControlsSheet.");
                return;
            }
            
            _controlSettings = _globalSettingsManager.GetControlSettings();
            
            if (_controlSettings == null)
            {
                LogHelper.LogError("ControlSettings is null in GlobalSettingsManager.");
                return;
            }
            
            // Paired with the Unsubscribe in OnDestroy, so no callback outlives this component.
            _controlSettings.Subscribe(OnControlSettingsChanged);
        }

        private void Start()
        {
            InitializeUIComponents();
        }

        private void OnDestroy()
        {
            if (_controlSettings != null)
            {
                _controlSettings.Unsubscribe(OnControlSettingsChanged);
            }
        }

        private void InitializeUIComponents()
        {
            // Set up slider ranges
            if (_mouseSensitivitySlider != null)
            {
                // The range must be set before UpdateUIFromSettings assigns the stored
                // sensitivity, because a slider clamps its value to the current range. For
                // example, a stored 150 would show as 100.
                _mouseSensitivitySlider.minValue = 0f;
                _mouseSensitivitySlider.maxValue = 100f;
                // Fractional steps are allowed, so the stored sensitivity can be any float from 0
                // to 100, such as 37.5.
                _mouseSensitivitySlider.wholeNumbers = false;
            }

            // Update UI from loaded settings
            UpdateUIFromSettings();

            // Controller Settings dropdown
            if (_controllerSettingsDropdown != null)
            {
                // ClearOptions resets the shown selection, so the stored mode is reapplied without
                // notifying after the list is rebuilt. Option order must follow the integer values
                // of ControllerMode; for example, "Left-Handed" at index 2 becomes
                // (ControllerMode)2.
                _controllerSettingsDropdown.ClearOptions();
                _controllerSettingsDropdown.AddOptions(new System.Collections.Generic.List<string> { "Default", "Right-Handed", "Left-Handed" });
                _controllerSettingsDropdown.SetValueWithoutNotify((int)_controlSettings.ControllerMode);
                SetupHapticFeedback(_controllerSettingsDropdown.gameObject);
                _controllerSettingsDropdown.onValueChanged.AddListener(value => _controlSettings.ControllerMode = (ControllerMode)value);
            }

            // Keyboard dropdown
            if (_keyboardDropdown != null)
            {
                _keyboardDropdown.ClearOptions();
                // Same pattern as the controller dropdown: "Numpad" at index 2 is stored as
                // (KeyboardMode)2.
                _keyboardDropdown.AddOptions(new System.Collections.Generic.List<string> { "Default", "Advance", "Numpad" });
                _keyboardDropdown.SetValueWithoutNotify((int)_controlSettings.KeyboardMode);
                SetupHapticFeedback(_keyboardDropdown.gameObject);
                _keyboardDropdown.onValueChanged.AddListener(value => _controlSettings.KeyboardMode = (KeyboardMode)value);
            }

            // Mouse dropdown
            if (_mouseDropdown != null)
            {
                _mouseDropdown.ClearOptions();
                // With a single "Default" entry, the only index this dropdown can report is 0, so
                // any selection stores (MouseMode)0.
                _mouseDropdown.AddOptions(new System.Collections.Generic.List<string> { "Default" });
                SetupHapticFeedback(_mouseDropdown.gameObject);
                _mouseDropdown.onValueChanged.AddListener(value => _controlSettings.MouseMode = (MouseMode)value);
            }

            // Gamepad dropdown
            if (_gamepadDropdown != null)
            {
                _gamepadDropdown.ClearOptions();
                // Also a single entry, so a selection can only store (GamepadMode)0.
                _gamepadDropdown.AddOptions(new System.Collections.Generic.List<string> { "Default" });
                SetupHapticFeedback(_gamepadDropdown.gameObject);
                _gamepadDropdown.onValueChanged.AddListener(value => _controlSettings.GamepadMode = (GamepadMode)value);
            }

            // Mouse sensitivity slider
            if (_mouseSensitivitySlider != null)
            {
                SetupHapticFeedback(_mouseSensitivitySlider.gameObject);
                _mouseSensitivitySlider.onValueChanged.AddListener(value =>
                {
                    // Logs every value the slider reports, so a drag produces one log line per
                    // change.
                    Debug.Log("[Settingok] _mouseSensitivitySlider = " + value);
                    _controlSettings.MouseSensitivity = value;
                });
            }

            // Invert mouse look toggle
            if (_invertMouseLookToggle != null)
            {
                SetupHapticFeedback(_invertMouseLookToggle.gameObject);
                _invertMouseLookToggle.onValueChanged.AddListener(value => _controlSettings.InvertMouseLook = value);
            }

            // Enable teleport toggle
            if (enableTeleportToggle != null)
            {
                SetupHapticFeedback(enableTeleportToggle.gameObject);
                enableTeleportToggle.onValueChanged.AddListener(value => _controlSettings.EnableTeleport = value);
            }
        }

        /// <summary>
        /// Reuses an existing XRUIHapticFeedback or adds one, so repeated calls do not stack
        /// components. Hover uses half intensity and selection uses full intensity.
        /// </summary>
        private void SetupHapticFeedback(GameObject targetGameObject)
        {
            if (targetGameObject == null) return;
            
            var haptic = targetGameObject.GetComponent<XRUIHapticFeedback>();
            if (haptic == null)
            {
                haptic = targetGameObject.AddComponent<XRUIHapticFeedback>();
            }
            
            haptic.OnHoverEnter = new HapticSettings { active = true, intensity = 0.5f };
            haptic.OnSelectEnter = new HapticSettings { active = true, intensity = 1f };
        }

        /// <summary>
        /// Called at start and on every ControlSettings change. After start, an assignment that
        /// changes a control's value fires its listener, which writes that same value back into
        /// ControlSettings.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            // Update dropdown values
            if (_controllerSettingsDropdown != null)
            {
                _controllerSettingsDropdown.value = (int)_controlSettings.ControllerMode;
            }

            if (_keyboardDropdown != null)
            {
                _keyboardDropdown.value = (int)_controlSettings.KeyboardMode;
            }

            if (_mouseDropdown != null)
            {
                _mouseDropdown.value = (int)_controlSettings.MouseMode;
            }

            if (_gamepadDropdown != null)
            {
                _gamepadDropdown.value = (int)_controlSettings.GamepadMode;
            }

            // Update mouse sensitivity slider
            if (_mouseSensitivitySlider != null)
            {
                _mouseSensitivitySlider.value = _controlSettings.MouseSensitivity;
            }

            // Update invert mouse look toggle
            if (_invertMouseLookToggle != null)
            {
                _invertMouseLookToggle.isOn = _controlSettings.InvertMouseLook;
            }

            // Update enable teleport toggle
            if (enableTeleportToggle != null)
            {
                enableTeleportToggle.isOn = _controlSettings.EnableTeleport;
            }
        }

        private void OnControlSettingsChanged(ControlSettings settings)
        {
            // The argument is unused; the refresh reads the cached _controlSettings.
            UpdateUIFromSettings();
        }

        /// <summary>
        /// Left empty; this section sets itself up through Awake and Start instead.
        /// </summary>
        public override void Setup()
        {
        }
    }
}
