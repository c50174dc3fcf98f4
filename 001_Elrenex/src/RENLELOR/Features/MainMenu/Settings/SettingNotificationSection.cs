/*
 * Connects the notification page of the settings menu to three settings objects from
 * GlobalSettingsManager: notification, accessibility (haptics) and sound. Awake resolves each
 * object and subscribes to it. OnEnable pushes the stored values into the controls, and Start
 * attaches the control listeners and sets up the countdown toggles, so on first activation the
 * controls are filled before any listener exists and that fill is not written back. After that,
 * edits flow from control to listener to settings property, while changes raised by the settings
 * objects flow back through the three On…Changed handlers. The countdown toggles (one global, one
 * per notification category) save an on/off flag, a chosen duration value and an end time stored
 * as a tick count in a string.
 */
using System;



using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;

using Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Sheets;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using VContainer;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingNotificationSection : SettingSection
    {
        /// <summary>
        /// Filled by the container. Awake reads it, and if it is missing it logs an error and
        /// leaves all three settings fields null.
        /// </summary>
        [Inject]
        private GlobalSettingsManager _globalSettingsManager;

        // Setting Popup for Block notifications
        [SerializeField] private GameObject gameObjectBlockNotifications;

        [Header("GlobalSetting UI Components")]
        [SerializeField] private Toggle _enableAllNotificationsToggle;
        /// <summary>
        /// Countdown toggle for all notifications. Its state is saved into DisplayNotifications,
        /// DisplayNotificationCountDown and AllNotificationEndTime.
        /// </summary>
        [SerializeField] private TimerToggleListItem timerToggleAllNotifications;

        [Header("SoundFeedback UI Components")]
        [SerializeField] private Slider _notificationVolumeSlider;
        [SerializeField] private TextMeshProUGUI _notificationVolumeText;

        [Header("Haptic Feedback UI Components")]
        [SerializeField] private Toggle _notificationHapticToggle;
        [SerializeField] private Slider _notificationHapticIntencitySlider;
        [SerializeField] private TextMeshProUGUI _notificationHapticIntencityText;

        [Header("Notification Icon UI Components")]
        [SerializeField] private TMP_Dropdown _notificationIconDropdown;
        [SerializeField] private Slider _timeDisplaySlider;
        [SerializeField] private TextMeshProUGUI _timeDisplayText;
        [SerializeField] private Slider _iconOpacitySlider;
        [SerializeField] private TextMeshProUGUI _iconOpacityText;
        /// <summary>
        /// Per-category countdown toggles. Each item's Type picks which group of notification
        /// properties it reads and writes, and an item whose Type matches none of the five handled
        /// cases is not set up.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<TimerToggleListItem> timerToggleManagers;

        /// <summary>
        /// These three are cached in Awake and stay null when the manager is missing or returns
        /// null for them.
        /// </summary>
        private NotificationSettings _notificationSettings;
        private AccessibilitySettings _accessibilitySettings;
        private SoundSettings _soundSettings;

        private void Awake()
        {
            if (_globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingNotificationSheet.");
                return;
            }

            _notificationSettings = _globalSettingsManager.GetNotificationSettings();
            _accessibilitySettings = _globalSettingsManager.GetAccessibilitySettings();
            _soundSettings = _globalSettingsManager.GetSoundSettings();

            // Each settings object is checked and subscribed separately, so a missing one only
            // logs and does not stop the others from being wired.
            if (_notificationSettings == null)
            {
                LogHelper.LogError("NotificationSettings is null in GlobalSettingsManager.");
            }
            else
            {
                _notificationSettings.Subscribe(OnNotificationSettingsChanged);
            }

            if (_accessibilitySettings == null)
            {
                LogHelper.LogError("_accessibilitySettings is null in GlobalSettingsManager.");
            }
            else
            {
                _accessibilitySettings.Subscribe(OnAccessibilitySettingsChanged);
            }

            if (_soundSettings == null)
            {
                LogHelper.LogError("_soundSettings is null in GlobalSettingsManager.");
            }
            else
            {
                _soundSettings.Subscribe(OnSoundSettingsChanged);
            }
        }

        /// <summary>
        /// Listeners are attached here, after Unity's first OnEnable has already filled the
        /// controls.
        /// </summary>
        private void Start()
        {
            InitializeUIComponents();
        }

        /// <summary>
        /// Runs on every activation, so reopening the section re-reads values that may have changed
        /// while it was hidden. On first activation Unity runs it after Awake and before Start.
        /// </summary>
        private void OnEnable()
        {
            UpdateUIFromSettings();
        }

        private void OnDestroy()
        {
            if (_notificationSettings != null)
            {
                _notificationSettings.Unsubscribe(OnNotificationSettingsChanged);
            }
        }

        /// <summary>
        /// Adds a listener to each assigned control and skips unassigned ones. It then initializes
        /// every countdown toggle with its stored state and a callback that writes later changes
        /// back to the notification settings.
        /// </summary>
        private void InitializeUIComponents()
        {
            //Global Toggle
            if (_enableAllNotificationsToggle != null)
            {
                // Storing false here also shows the block-notifications overlay, and storing true
                // hides it.
                _enableAllNotificationsToggle.onValueChanged.AddListener((value) =>
                {
                    _notificationSettings.DisplayNotifications = value;
                    gameObjectBlockNotifications.SetActive(!value);
                });
            }

            // SoundFeedback
            if (_notificationVolumeSlider != null)
            {
                // Stores the slider value unchanged as the notification volume.
                _notificationVolumeSlider.onValueChanged.AddListener((value) =>
                {
                    _soundSettings.NotificationVolume = value;
                });
            }
            if (_notificationVolumeSlider != null)
            {
                _notificationVolumeSlider.onValueChanged.AddListener((value) =>
                {
                    _soundSettings.NotificationVolume = value;
                });
            }

            // Haptic Feedback
            if (_notificationHapticToggle != null)
            {
                // Hides the intensity slider while haptics are off, so intensity can only be
                // adjusted while they are enabled.
                _notificationHapticToggle.onValueChanged.AddListener((value) =>
                {
                    _accessibilitySettings.NotificationHapticEnabled = value;
                    _notificationHapticIntencitySlider.gameObject.SetActive(value);
                });
            }
            if (_notificationHapticIntencitySlider != null)
            {
                _notificationHapticIntencitySlider.onValueChanged.AddListener((value) =>
                {
                    // Intensity is stored as the raw slider value.
                    _accessibilitySettings.NotificationHapticIntensity = value;
                });
            }

            // Notification Icon
            if (_timeDisplaySlider != null)
            {
                _timeDisplaySlider.onValueChanged.AddListener((value) =>
                {
                    // Scales the slider value by 30 and rounds to a whole number before storing.
                    // For example, 0.5 gives 15 and 0.51 gives 15.3, which rounds to 15.
                    int rounded = Mathf.RoundToInt(value * 30);
                    _notificationSettings.TimeDisplayNotification = rounded;
                });
            }
            if (_iconOpacitySlider != null)
            {
                _iconOpacitySlider.onValueChanged.AddListener((value) =>
                {
                    _notificationSettings.IconOpacityNotification = value;
                });
            }
            if (_notificationIconDropdown != null)
            {
                _notificationIconDropdown.onValueChanged.AddListener((value) =>
                {
                    // The selected option's index is stored as is, so the stored value is a
                    // position in the dropdown list.
                    _notificationSettings.NotificationDropdownType = value;
                });
            }

            // global countdown
            timerToggleAllNotifications.TimerToggleManager.Initialize
            (
                    _notificationSettings.DisplayNotifications,
                    _notificationSettings.DisplayNotificationCountDown,
                    _notificationSettings.AllNotificationEndTime,
                    data =>
                    {
                        // Called by the toggle item with its current state. The end time is saved
                        // as its tick count turned into a string, and LoadState later receives
                        // that same string back.
                        _notificationSettings.DisplayNotifications = data.isOn;
                        _notificationSettings.DisplayNotificationCountDown = data.dropdownValue;
                        _notificationSettings.AllNotificationEndTime = data.endTimeTicks.ToString();
                    }
                );

            // singular countdown
            foreach (var manager in timerToggleManagers)
            {
                // Chooses the settings group for the item's category. The five cases differ only
                // in which Enable, CountDown and EndTime properties they bind.
                switch (manager.Type)
                {
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.WORLD:
                        manager.TimerToggleManager.Initialize
                        (
                                _notificationSettings.WorldNotificationEnable,
                                _notificationSettings.WorldNotificationCountDown,
                                _notificationSettings.WorldNotificationEndTime,
                                data =>
                                {
                                    _notificationSettings.WorldNotificationEnable = data.isOn;
                                    _notificationSettings.WorldNotificationCountDown = data.dropdownValue;
                                    _notificationSettings.WorldNotificationEndTime = data.endTimeTicks.ToString();
                                }
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.AVATAR:
                        manager.TimerToggleManager.Initialize
                        (
                                _notificationSettings.AvatarNotificationEnable,
                                _notificationSettings.AvatarNotificationCountDown,
                                _notificationSettings.AvatarNotificationEndTime,
                                data =>
                                {
                                    _notificationSettings.AvatarNotificationEnable = data.isOn;
                                    _notificationSettings.AvatarNotificationCountDown = data.dropdownValue;
                                    _notificationSettings.AvatarNotificationEndTime = data.endTimeTicks.ToString();
                                }
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.SOCIAL:
                        manager.TimerToggleManager.Initialize
                        (
                                _notificationSettings.SocialNotificationEnable,
                                _notificationSettings.SocialNotificationCountDown,
                                _notificationSettings.SocialNotificationEndTime,
                                data =>
                                {
                                    _notificationSettings.SocialNotificationEnable = data.isOn;
                                    _notificationSettings.SocialNotificationCountDown = data.dropdownValue;
                                    _notificationSettings.SocialNotificationEndTime = data.endTimeTicks.ToString();
                                }
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.EVENT:
                        manager.TimerToggleManager.Initialize
                        (
                                _notificationSettings.EventNotificationEnable,
                                _notificationSettings.EventNotificationCountDown,
                                _notificationSettings.EventNotificationEndTime,
                                data =>
                                {
                                    _notificationSettings.EventNotificationEnable = data.isOn;
                                    _notificationSettings.EventNotificationCountDown = data.dropdownValue;
                                    _notificationSettings.EventNotificationEndTime = data.endTimeTicks.ToString();
                                }
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.SYSTEM:
                        manager.TimerToggleManager.Initialize
                        (
                                _notificationSettings.SystemNotificationEnable,
                                _notificationSettings.SystemNotificationCountDown,
                                _notificationSettings.SystemNotificationEndTime,
                                data =>
                                {
                                    _notificationSettings.SystemNotificationEnable = data.isOn;
                                    _notificationSettings.SystemNotificationCountDown = data.dropdownValue;
                                    _notificationSettings.SystemNotificationEndTime = data.endTimeTicks.ToString();
                                }
                            );
                        break;
                }
            }
        }

        /// <summary>
        /// Pushes stored values into every control by calling the three change handlers directly
        /// with the cached objects. It then restores each countdown toggle through LoadState, which
        /// is passed no callback, unlike Initialize.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            OnNotificationSettingsChanged(_notificationSettings);
            OnAccessibilitySettingsChanged(_accessibilitySettings);
            OnSoundSettingsChanged(_soundSettings);

            // Global countdown
            timerToggleAllNotifications.TimerToggleManager.LoadState
            (
                _notificationSettings.DisplayNotifications,
                _notificationSettings.DisplayNotificationCountDown,
                _notificationSettings.AllNotificationEndTime
            );

            // Singular countdown
            foreach (var manager in timerToggleManagers)
            {
                // Same category dispatch as in InitializeUIComponents, so both switches must list
                // the same categories to stay in step.
                switch (manager.Type)
                {
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.WORLD:
                        manager.TimerToggleManager.LoadState
                        (
                                _notificationSettings.WorldNotificationEnable,
                                _notificationSettings.WorldNotificationCountDown,
                                _notificationSettings.WorldNotificationEndTime
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.AVATAR:
                        manager.TimerToggleManager.LoadState
                        (
                                _notificationSettings.AvatarNotificationEnable,
                                _notificationSettings.AvatarNotificationCountDown,
                                _notificationSettings.AvatarNotificationEndTime
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.SOCIAL:
                        manager.TimerToggleManager.LoadState
                        (
                                _notificationSettings.SocialNotificationEnable,
                                _notificationSettings.SocialNotificationCountDown,
                                _notificationSettings.SocialNotificationEndTime
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.EVENT:
                        manager.TimerToggleManager.LoadState
                        (
                                _notificationSettings.EventNotificationEnable,
                                _notificationSettings.EventNotificationCountDown,
                                _notificationSettings.EventNotificationEndTime
                            );
                        break;
                    case Features.MainMenu.Notifications.NotificationMenuItem.NotificationType.SYSTEM:
                        manager.TimerToggleManager.LoadState
                        (
                                _notificationSettings.SystemNotificationEnable,
                                _notificationSettings.SystemNotificationCountDown,
                                _notificationSettings.SystemNotificationEndTime
                            );
                        break;
                }
            }
        }

        /// <summary>
        /// Brings the notification controls in line with the given settings. Each write is guarded
        /// by an inequality check, so a control is only touched, and its onValueChanged only
        /// raised, when what it shows differs from the stored value.
        /// </summary>
        private void OnNotificationSettingsChanged(NotificationSettings settings)
        {
            if (_enableAllNotificationsToggle != null && _enableAllNotificationsToggle.isOn != settings.DisplayNotifications)
            {
                _enableAllNotificationsToggle.isOn = settings.DisplayNotifications;
            }
            // The overlay follows the flag even when the master toggle is unassigned.
            gameObjectBlockNotifications?.SetActive(!settings.DisplayNotifications);

            if (_notificationIconDropdown != null && _notificationIconDropdown.value != settings.NotificationDropdownType)
            {
                _notificationIconDropdown.value = settings.NotificationDropdownType;
            }
            // Divides by 30 to undo the scaling applied by the time-display listener before
            // comparing with the slider.
            if (_timeDisplaySlider != null && !Mathf.Approximately(_timeDisplaySlider.value, settings.TimeDisplayNotification / 30))
            {
                _timeDisplaySlider.value = settings.TimeDisplayNotification / 30;
            }
            // The label shows the stored value passed through the same /30 and back ×30 steps,
            // formatted with no decimals.
            if (_timeDisplayText != null && _timeDisplayText.text != string.Format("{0:0}", (settings.TimeDisplayNotification / 30) * 30))
            {
                _timeDisplayText.text = string.Format("{0:0}", (settings.TimeDisplayNotification / 30) * 30);
            }
            if (_iconOpacitySlider != null && !Mathf.Approximately(_iconOpacitySlider.value, settings.IconOpacityNotification))
            {
                _iconOpacitySlider.value = settings.IconOpacityNotification;
            }
            if (_iconOpacityText != null)
            {
                // Compared as text, so the label is only rewritten when its one-decimal form
                // changes.
                if (_iconOpacityText.text != settings.IconOpacityNotification.ToString("F1"))
                {
                    _iconOpacityText.text = settings.IconOpacityNotification.ToString("F1");
                }
            }

        }

        /// <summary>
        /// Reads the cached _accessibilitySettings field rather than the argument. The toggle,
        /// slider and one-decimal label are each updated only when they differ from the stored
        /// values.
        /// </summary>
        private void OnAccessibilitySettingsChanged(AccessibilitySettings settings)
        {
            if (_notificationHapticToggle != null && _notificationHapticToggle.isOn != _accessibilitySettings.NotificationHapticEnabled)
            {
                _notificationHapticToggle.isOn = _accessibilitySettings.NotificationHapticEnabled;
            }
            if (_notificationHapticIntencitySlider != null && !Mathf.Approximately(_notificationHapticIntencitySlider.value, _accessibilitySettings.NotificationHapticIntensity))
            {
                _notificationHapticIntencitySlider.value = _accessibilitySettings.NotificationHapticIntensity;
            }
            if (_notificationHapticIntencityText != null)
            {
                if (_notificationHapticIntencityText.text != _accessibilitySettings.NotificationHapticIntensity.ToString("F1"))
                {
                    _notificationHapticIntencityText.text = _accessibilitySettings.NotificationHapticIntensity.ToString("F1");
                }
            }
        }

        /// <summary>
        /// Reads the cached _soundSettings field rather than the argument, and moves the slider
        /// only when it is not approximately equal to the stored volume.
        /// </summary>
        private void OnSoundSettingsChanged(SoundSettings settings)
        {
            if (_notificationVolumeSlider != null && !Mathf.Approximately(_notificationVolumeSlider.value, _soundSettings.NotificationVolume))
            {
                _notificationVolumeSlider.value = _soundSettings.NotificationVolume;
            }
            if (_notificationVolumeText != null)
            {
                if (_notificationVolumeText.text != _soundSettings.NotificationVolume.ToString("F1"))
                {
                    // A volume of 0, or one approximately equal to 1, is shown as is. Any other
                    // value is first rounded up to the next tenth: 0.42 becomes 4.2, the ceiling
                    // gives 5, and the label reads 0.5.
                    _notificationVolumeText.text = _soundSettings.NotificationVolume == 0 || Mathf.Approximately(_soundSettings.NotificationVolume, 1) ? _soundSettings.NotificationVolume.ToString("F1") : (Mathf.Ceil((_soundSettings.NotificationVolume * 10)) / 10).ToString("F1");
                }
            }
        }

        /// <summary>
        /// Left empty, because this section does all its work in its Unity callbacks.
        /// </summary>
        public override void Setup()
        {
        }
    }
}
