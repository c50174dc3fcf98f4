/*
 * Presents the sound settings from GlobalSettingsManager as UnityWeld-bindable properties: the
 * volumes, the microphone device dropdown and the mic icon visibility mode. Setup fills the device
 * dropdown, loads each volume through its property setter and derives the three visibility flags
 * from the stored mode. Each setter skips a value equal to the current one. Otherwise it stores
 * the value in its field and in the sound settings, then raises PropertyChanged for itself and for
 * its percent text property where one exists, so bound views refresh. Interactive controls get an
 * XRUIHapticFeedback component for hover and select.
 */
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using TMPro;
using UnityEngine;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityWeld.Binding;
using VContainer;
using System.Collections.Generic;
using System.Linq;
using RENLELOR.Handler;
using Random = UnityEngine.Random;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class SettingAudioVoiceSection : SettingSection, INotifyPropertyChanged
    {
        /// <summary>
        /// Injected. Every setter and loader calls GetSoundSettings on it again instead of keeping
        /// the sound settings in a field.
        /// </summary>
        [Inject] private GlobalSettingsManager globalSettingsManager;

        /// <summary>
        /// Mic visibility toggle objects. This class only attaches haptic feedback to them, and
        /// their state flows through the IsOn properties.
        /// </summary>
        [SerializeField] private List<GameObject> _toggles = new List<GameObject>();

        /// <summary>
        /// May be left unassigned, and the dropdown setup methods then return without doing
        /// anything.
        /// </summary>
        [SerializeField] private TMP_Dropdown deviceDropdown;


        #region Properties

        /// <summary>
        /// Backing fields start at 0 and false, and each setter compares the incoming value against
        /// its field.
        /// </summary>
        private float _masterVolumer;
        private float _volumeUISound;
        private float _volumeWorld;
        private float _volumeAvatar;
        private float _volumeVoice;
        private float _volumeBackGround;
        private float _volumeEnvironment;
        private float _volumePhone;
        private float _notificationVolume;
        private float _volumeMusic;
        private int _valueDeviceDropdown;
        private bool _isOnAlways;
        private bool _isOnWhenMuted;
        private bool _isOnWhenActivity;

        #endregion

        void OnApplicationFocus(bool hasFocus)
        {
        }

        /// <summary>
        /// Not called from this class's Unity callbacks, so until it runs every property keeps its
        /// default of 0 or false.
        /// </summary>
        public override void Setup()
        {
            // Lazy initialization 
            InitializeDeviceDropdown();
            LoadVolumeSoundSettings();
            InitializeMicVisibilityToggles();
        }

        public void OnEnable()
        {
        }

        private void LoadVolumeSoundSettings()
        {
            var value = globalSettingsManager.GetSoundSettings();
            // Assigning through the properties writes each value back to the same settings and
            // notifies bindings. A stored value of 0 equals the field's default, so that property
            // returns early and raises no notification.
            MasterVolume = value.MasterVolume;
            VolumePhone = value.PhoneVolume;
            VolumeNotification = value.NotificationVolume;
            VolumeMusic = value.MusicVolume;
            VolumeAvatar = value.AvatarsVolume;
            VolumeWorld = value.WorldVolume;
            VolumeVoice = value.VoicesVolume;
            VolumeBackGround = value.BackgroundSoundVolume;
            VolumeUISound = value.UISoundVolume;
            // Environment maps to VolumeEnvironment, which has no percent text property, like
            // VolumeNotification.
            VolumeEnvironment = value.Environment;

            Debug.Log(
                $"[LoadVolumeSoundSettings] " +
                $"MasterVolume: {MasterVolume}, " +
                $"PhoneVolume: {VolumePhone}, " +
                $"NotificationVolume: {VolumeNotification}, " +
                $"AvatarsVolume: {VolumeAvatar}, " +
                $"WorldVolume: {VolumeWorld}, " +
                $"VoicesVolume: {VolumeVoice}, " +
                $"BackgroundSoundVolume: {VolumeBackGround}, " +
                $"UISoundVolume: {VolumeUISound}, " +
                $"Music: {VolumeMusic}, " +
                $"Environment: {VolumeEnvironment}"
            );
        }

        /// <summary>
        /// Makes sure the object has an XRUIHapticFeedback, reusing one that already exists, and
        /// sets hover to intensity 0.5 and select to intensity 1, both active. A repeated call only
        /// replaces these two settings.
        /// </summary>
        private void HapticTrigger(GameObject targetGameobject)
        {
            var d = targetGameobject.GetComponent<XRUIHapticFeedback>();
            if (d == null) d = targetGameobject.AddComponent<XRUIHapticFeedback>();
            d.OnHoverEnter = new HapticSettings()
            {
                active = true,
                intensity = 0.5f
            };
            d.OnSelectEnter = new HapticSettings()
            {
                active = true,
                intensity = 1f,
            };
        }

        private void InitializeDeviceDropdown()
        {
            if (deviceDropdown == null) return;

            HapticTrigger(deviceDropdown.gameObject);
            deviceDropdown.ClearOptions();

            // Get devices, handle empty case
            string[] devices = Microphone.devices;
            // With no microphones, a single "Default" entry keeps both the list and index 0 valid.
            List<string> deviceList = devices.Length > 0
                ? devices.ToList()
                : new List<string> { "Default" };

            deviceDropdown.AddOptions(deviceList);

            // Get selected device, with fallback
            int valueIndex = deviceList.IndexOf(globalSettingsManager.GetSoundSettings().SelectedDevice);
            valueIndex = valueIndex >= 0 ? valueIndex : 0;

            deviceDropdown.value = valueIndex;
            // The name written back is the entry the dropdown shows, so the settings and the
            // dropdown agree after setup.
            globalSettingsManager.GetSoundSettings().SelectedDevice = deviceList[valueIndex];
            deviceDropdown.captionText.text = deviceList[valueIndex];
        }

        /// <summary>
        /// Fills the dropdown with only "Default" and stores "Default" as the selected device,
        /// whatever microphones exist.
        /// </summary>
        private void SetupDeviceDropdownFallback()
        {
            if (deviceDropdown == null) return;

            HapticTrigger(deviceDropdown.gameObject);
            deviceDropdown.ClearOptions();

            // Always provide at least one option
            var deviceList = new List<string> { "Default" };
            deviceDropdown.AddOptions(deviceList);
            deviceDropdown.value = 0;
            globalSettingsManager.GetSoundSettings().SelectedDevice = "Default";
            deviceDropdown.captionText.text = "Default";
        }

        private void InitializeMicVisibilityToggles()
        {
            // With no toggles configured, the method returns before the visibility flags are
            // loaded, so all three stay false.
            if (_toggles.Count < 1)
                return;

            // Add haptic feedback safely
            foreach (var toggle in _toggles)
            {
                HapticTrigger(toggle);
            }

            // Load settings and set initial state
            var value = globalSettingsManager.GetSoundSettings();
            // At most one flag becomes true, and a stored mode other than these three leaves all
            // of them false. Setting a flag to true writes the same mode back.
            IsOnAlways = value.MicIconVisibility == MicIconVisibility.ALWAYS;
            IsOnWhenMuted = value.MicIconVisibility == MicIconVisibility.WHEN_MUTED;
            IsOnWhenActivity = value.MicIconVisibility == MicIconVisibility.WHEN_ACTIVITY;
        }


        #region UI Lv1

        /// <summary>
        /// Percent text for a bound label: 0.756 gives "76". It has no setter and refreshes only
        /// through the extra notification raised by MasterVolume.
        /// </summary>
        [Binding]
        public string MasterVolumeValue => (_masterVolumer * 100).ToString("F0");

        [Binding]
        public float MasterVolume
        {
            get => _masterVolumer;
            set
            {
                // Equals on two boxed floats is exact equality. The early return stops a bound
                // slider that echoes the value back from causing another write and notification.
                if (Equals(_masterVolumer, value)) return;
                // Chained assignment: the field is set first, and the same value then goes to the
                // sound settings.
                globalSettingsManager.GetSoundSettings().MasterVolume = _masterVolumer = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MasterVolumeValue));
            }
        }

        #endregion

        #region UI Lv2

        // --- UI SOUND

        [Binding]
        public string VolumeUISoundValue => (_volumeUISound * 100).ToString("F0");

        [Binding]
        public float VolumeUISound
        {
            get => _volumeUISound;
            set
            {
                if (Equals(_volumeUISound, value)) return;
                globalSettingsManager.GetSoundSettings().UISoundVolume = _volumeUISound = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumeUISoundValue));
            }
        }

        // --- WORLD

        [Binding]
        public string VolumeWorldValue => (_volumeWorld * 100).ToString("F0");

        [Binding]
        public float VolumeWorld
        {
            get => _volumeWorld;
            set
            {
                if (Equals(_volumeWorld, value)) return;
                globalSettingsManager.GetSoundSettings().WorldVolume = _volumeWorld = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumeWorldValue));
            }
        }

        // --- AVATAR

        [Binding]
        public string VolumeAvatarValue => (_volumeAvatar * 100).ToString("F0");

        [Binding]
        public float VolumeAvatar
        {
            get => _volumeAvatar;
            set
            {
                if (Equals(_volumeAvatar, value)) return;
                globalSettingsManager.GetSoundSettings().AvatarsVolume = _volumeAvatar = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumeAvatarValue));
            }
        }

        // --- VOICE

        [Binding]
        public string VolumeVoiceValue => (_volumeVoice * 100).ToString("F0");

        [Binding]
        public float VolumeVoice
        {
            get => _volumeVoice;
            set
            {
                if (Equals(_volumeVoice, value)) return;
                globalSettingsManager.GetSoundSettings().VoicesVolume = _volumeVoice = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumeVoiceValue));
            }
        }

        // --- BACKGROUND

        [Binding]
        public string VolumeBackGroundValue => (_volumeBackGround * 100).ToString("F0");

        [Binding]
        public float VolumeBackGround
        {
            get => _volumeBackGround;
            set
            {
                if (Equals(_volumeBackGround, value)) return;
                globalSettingsManager.GetSoundSettings().BackgroundSoundVolume = _volumeBackGround = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumeBackGroundValue));
            }
        }

        // --- ENVIRONMENT

        [Binding]
        public float VolumeEnvironment
        {
            get => _volumeEnvironment;
            set
            {
                if (Equals(_volumeEnvironment, value)) return;
                globalSettingsManager.GetSoundSettings().Environment = _volumeEnvironment = value;
                // Only one notification is raised, because this volume has no percent text
                // property.
                OnPropertyChanged();
            }
        }

        [Binding] public string VolumePhoneValue => (_volumePhone * 100).ToString("F0");

        [Binding]
        public float VolumePhone
        {
            get => _volumePhone;
            set
            {
                if (Equals(_volumePhone, value)) return;
                globalSettingsManager.GetSoundSettings().PhoneVolume = _volumePhone = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumePhoneValue));
            }
        }

        [Binding]
        public float VolumeNotification
        {
            get => _notificationVolume;
            set
            {
                if (Equals(_notificationVolume, value)) return;
                globalSettingsManager.GetSoundSettings().NotificationVolume = _notificationVolume = value;
                // Like VolumeEnvironment, this raises a single notification, because there is no
                // percent text property for it.
                OnPropertyChanged();
            }
        }

        [Binding]
        public string VolumeMusicValue => (_volumeMusic * 100).ToString("F0");

        [Binding]
        public float VolumeMusic
        {
            get => _volumeMusic;
            set
            {
                if (Equals(_volumeMusic, value)) return;
                globalSettingsManager.GetSoundSettings().MusicVolume = _volumeMusic = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VolumeMusicValue));
            }
        }

        [Binding]
        public int ValueDeviceDropdown
        {
            get => _valueDeviceDropdown;
            set
            {
                if (Equals(_valueDeviceDropdown, value)) return;
                _valueDeviceDropdown = value;
                // The index picks the option text passed to SetMic, so it must fall within the
                // dropdown's current options.
                globalSettingsManager.GetSoundSettings().SetMic(
                    deviceDropdown.options[_valueDeviceDropdown].text
                );
                OnPropertyChanged();
            }
        }

        #endregion

        #region UI Lv3

        /// <summary>
        /// The three IsOn flags act like a radio group only through the stored mode. Turning one on
        /// writes its mode, turning one off only clears that flag and leaves the mode as it was,
        /// and no flag clears the others.
        /// </summary>
        [Binding]
        public bool IsOnAlways
        {
            get => _isOnAlways;
            set
            {
                if (Equals(_isOnAlways, value)) return;
                _isOnAlways = value;
                if (_isOnAlways)
                    globalSettingsManager.GetSoundSettings().MicIconVisibility = MicIconVisibility.ALWAYS;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsOnWhenMuted
        {
            get => _isOnWhenMuted;
            set
            {
                if (Equals(_isOnWhenMuted, value)) return;
                _isOnWhenMuted = value;
                if (_isOnWhenMuted)
                    globalSettingsManager.GetSoundSettings().MicIconVisibility = MicIconVisibility.WHEN_MUTED;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsOnWhenActivity
        {
            get => _isOnWhenActivity;
            set
            {
                if (Equals(_isOnWhenActivity, value)) return;
                _isOnWhenActivity = value;
                if (_isOnWhenActivity)
                    globalSettingsManager.GetSoundSettings().MicIconVisibility = MicIconVisibility.WHEN_ACTIVITY;
                OnPropertyChanged();
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the field under the default
        /// comparer for T. Otherwise it stores the value, notifies and returns true.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
