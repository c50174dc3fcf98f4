/*
 * Connects the avatar part of the settings menu to the shared AvatarSettings object from the
 * injected GlobalSettingsManager. Awake fetches the settings and subscribes to their change
 * callback. Start fills every assigned control from the settings and then attaches listeners that
 * write each user change straight back. OnDestroy removes the subscription. When the settings
 * report a change, OnAvatarSettingsChanged refreshes all controls, so edits made elsewhere show up
 * here as well. Unassigned controls are skipped everywhere.
 */
using System;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Avatar;
using RENLELOR.Handler;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingAvatarSection : SettingSection
    {
        // Avatar display UI components
        [Header("Avatar Display UI Components")]
        [SerializeField] private Toggle _showNameToggle;
        [SerializeField] private Slider _fontSizeSlider;
        [SerializeField] private Toggle _avatarGestureToggle;
        [SerializeField] private Toggle _scaleToggle;
        
        // Avatar interaction UI components
        [Header("Avatar Interaction UI Components")]
        [SerializeField] private Toggle _useAvatarInteractionsToggle;
        [SerializeField] private TMP_Dropdown _allowedDropdown;
        
        // Avatar culling UI components
        [Header("Avatar Culling UI Components")]
        [SerializeField] private Toggle _useAvatarCullingToggle;
        [SerializeField] private Slider _cullingDistanceSlider;
        [SerializeField] private Toggle _alwaysShowFriendAvatarsToggle;
        
        /// <summary>
        /// The shared settings instance that every control reads and writes. It stays null when
        /// Awake stops early, and OnDestroy checks for that before unsubscribing.
        /// </summary>
        private AvatarSettings _avatarSettings;
        
        /// <summary>
        /// Set by dependency injection. Awake logs an error and stops when it is still null.
        /// </summary>
        [Inject]
        private readonly GlobalSettingsManager _globalSettingsManager;

        private void Awake()
        {
            if (_globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingAvatarSheet.");
                return;
            }
            
            _avatarSettings = _globalSettingsManager.GetAvatarSettings();
            
            if (_avatarSettings == null)
            {
                LogHelper.LogError("AvatarSettings is null in GlobalSettingsManager.");
                return;
            }
            
            // Paired with the Unsubscribe in OnDestroy, so the callback does not outlive this
            // component.
            _avatarSettings.Subscribe(OnAvatarSettingsChanged);
        }

        private void Start()
        {
            // Runs after Awake, so _avatarSettings has already been fetched when the controls are
            // filled.
            InitializeUIComponents();
        }

        private void OnDestroy()
        {
            if (_avatarSettings != null)
            {
                _avatarSettings.Unsubscribe(OnAvatarSettingsChanged);
            }
        }

        private void InitializeUIComponents()
        {
            // Update UI from settings first
            UpdateUIFromSettings();

            // Show name toggle
            SetupToggle(_showNameToggle, value => _avatarSettings.ShowName = value);

            // Avatar gesture toggle
            SetupToggle(_avatarGestureToggle, value => _avatarSettings.AvatarGesture = value);

            // Scale toggle
            SetupToggle(_scaleToggle, value => _avatarSettings.Scale = value);


            // Use avatar interactions toggle
            SetupToggle(_useAvatarInteractionsToggle, value => _avatarSettings.UseAvatarInteractions = value);
            
            // Use avatar culling toggle
            SetupToggle(_useAvatarCullingToggle, value => _avatarSettings.UseAvatarCulling = value);
            
            // Always show friend avatars toggle
            SetupToggle(_alwaysShowFriendAvatarsToggle, value => _avatarSettings.AlwaysShowFriendAvatars = value);

            // Allowed dropdown
            if (_allowedDropdown != null)
            {
                // Rebuilding the options resets the shown selection, so the stored permission is
                // reapplied right after. The option order must follow the integer values of
                // AvatarInteractionPermission, because the index is cast straight to that enum.
                _allowedDropdown.ClearOptions();
                _allowedDropdown.AddOptions(new System.Collections.Generic.List<string> { "Nobody", "Friends", "Everyone" });
                _allowedDropdown.SetValueWithoutNotify((int)_avatarSettings.Allowed);
                SetupHapticFeedback(_allowedDropdown.gameObject);
                // Example: choosing "Friends" reports index 1, which is stored as
                // (AvatarInteractionPermission)1.
                _allowedDropdown.onValueChanged.AddListener(value => _avatarSettings.Allowed = (AvatarInteractionPermission)value);
            }

            // Culling distance slider
            if (_cullingDistanceSlider != null)
            {
                // Culling distance is edited on a 0 to 1 scale, and each move stores the slider
                // value unchanged as CullingDistance.
                _cullingDistanceSlider.minValue = 0f;
                _cullingDistanceSlider.maxValue = 1f;
                SetupHapticFeedback(_cullingDistanceSlider.gameObject);
                _cullingDistanceSlider.onValueChanged.AddListener(value => _avatarSettings.CullingDistance = value);
            }

            // Font size slider
            if (_fontSizeSlider != null)
            {
                SetupHapticFeedback(_fontSizeSlider.gameObject);
                _fontSizeSlider.onValueChanged.AddListener(value => _avatarSettings.FontSizeName = value);
            }
        }

        /// <summary>
        /// Shared helper for all six toggles. It adds haptics and forwards each new state to the
        /// given setter; a missing toggle is skipped silently.
        /// </summary>
        private void SetupToggle(Toggle toggle, Action<bool> onValueChanged)
        {
            if (toggle == null) return;
            SetupHapticFeedback(toggle.gameObject);
            toggle.onValueChanged.AddListener(value => onValueChanged?.Invoke(value));
        }

        /// <summary>
        /// Reuses an existing XRUIHapticFeedback or adds one, so repeated calls do not stack
        /// components. Hover gets half intensity and selection gets full intensity.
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
        /// Called at start and on every settings change. Once the listeners exist, assigning isOn
        /// or value fires a control's listener when the value differs, which writes that same value
        /// back into the settings.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            if (_showNameToggle != null)
            {
                _showNameToggle.isOn = _avatarSettings.ShowName;
            }

            if (_fontSizeSlider != null)
            {
                // The range is set before the value because a slider clamps to its range. For
                // example, a stored font size of 8 shows as 10.
                _fontSizeSlider.minValue = 10f;
                _fontSizeSlider.maxValue = 30f;
                _fontSizeSlider.value = _avatarSettings.FontSizeName;
            }

            if (_avatarGestureToggle != null)
            {
                _avatarGestureToggle.isOn = _avatarSettings.AvatarGesture;
            }

            if (_scaleToggle != null)
            {
                _scaleToggle.isOn = _avatarSettings.Scale;
            }

            if (_useAvatarInteractionsToggle != null)
            {
                _useAvatarInteractionsToggle.isOn = _avatarSettings.UseAvatarInteractions;
            }


            if (_allowedDropdown != null)
            {
                _allowedDropdown.value = (int)_avatarSettings.Allowed;
            }

            if (_useAvatarCullingToggle != null)
            {
                _useAvatarCullingToggle.isOn = _avatarSettings.UseAvatarCulling;
            }

            if (_cullingDistanceSlider != null)
            {
                _cullingDistanceSlider.value = _avatarSettings.CullingDistance;
            }
            
            if (_alwaysShowFriendAvatarsToggle != null)
            {
                _alwaysShowFriendAvatarsToggle.isOn = _avatarSettings.AlwaysShowFriendAvatars;
            }
        }

        private void OnAvatarSettingsChanged(AvatarSettings settings)
        {
            // The passed instance is not used; the refresh reads the cached _avatarSettings.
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
