/*
 * Binds a settings sheet's volume sliders, microphone device dropdown and mic-icon visibility
 * toggles to the SoundSettings object from the injected GlobalSettingsManager. Awake fetches that
 * object and wires each control once. Each control gets a haptic component, a starting value and a
 * listener that writes edits straight back into the settings. While the sheet is enabled it is
 * subscribed to the manager's sound-settings change notification, and UpdateUI then pushes the
 * current values back into the controls. If the manager or the settings are missing, Awake logs an
 * error and wires nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Object = System.Object;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Panels.SettingPanel.Sheets
{
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class SettingAudioVoiceSheet : Sheet
    {
        /// <summary>
        /// Filled by VContainer injection. OnEnable and OnDisable use it directly, so it must be
        /// injected before the sheet is first enabled.
        /// </summary>
        [Inject] private GlobalSettingsManager globalSettingsManager;
        /// <summary>
        /// Cached once in Awake. Every listener lambda and UpdateUI read this field at call time,
        /// so edits go into the object the manager returned.
        /// </summary>
        private SoundSettings soundSettings;

        [Header("Volume Sliders")]
        [SerializeField] private Slider masterVolumeSlider;
        [SerializeField] private Slider uiSoundVolumeSlider;
        [SerializeField] private Slider worldVolumeSlider;
        [SerializeField] private Slider avatarsVolumeSlider;
        [SerializeField] private Slider voicesVolumeSlider;
        [SerializeField] private Slider backgroundSoundVolumeSlider;
        [SerializeField] private Slider phoneVolumeSlider;
        [SerializeField] private Slider musicVolumeSlider;

        [Header("Device Dropdown")]
        [SerializeField] private TMP_Dropdown deviceDropdown;

        [Header("Mic Icon Visibility Toggles")]
        [SerializeField] private Toggle micAlwaysToggle;
        [SerializeField] private Toggle micWhenMutedToggle;
        [SerializeField] private Toggle micWhenActivityToggle;

        /// <summary>
        /// Only forwards to the base Sheet and logs the received data; the controls are not touched
        /// here.
        /// </summary>
        protected override void OnDataReceived(object data)
        {
            base.OnDataReceived(data);
            LogHelper.Log("OnDataReceived called at SettingAudioVoiceSheet " + data);
        }

        private void Awake()
        {
            // Both early returns leave every control unwired, so the controls keep their
            // serialized values and user edits are not stored.
            if (globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned.");
                return;
            }

            soundSettings = globalSettingsManager.GetSoundSettings();

            if (soundSettings == null)
            {
                LogHelper.LogError("SoundSettings is not assigned in GlobalSettingsManager.");
                return;
            }

            // Awake runs once per instance, so listeners are added a single time even when the
            // sheet is enabled and disabled repeatedly.
            InitializeUI();
        }

        /// <summary>
        /// Subscribing only while active means a hidden sheet stops refreshing. OnDisable removes
        /// the same method group, so re-enabling does not stack handlers.
        /// </summary>
        private void OnEnable()
        {
            globalSettingsManager.SubscribeSoundSettingsOnChanged(OnSoundSettingsChanged);
        }
        
        private void OnDisable()
        {
            globalSettingsManager.UnSubscribeSoundSettingsOnChanged(OnSoundSettingsChanged);
        }

        private void InitializeUI()
        {
            // Initialize sliders
            InitializeSlider(masterVolumeSlider, soundSettings.MasterVolume, value => soundSettings.MasterVolume = value);
            InitializeSlider(uiSoundVolumeSlider, soundSettings.UISoundVolume, value => soundSettings.UISoundVolume = value);
            InitializeSlider(worldVolumeSlider, soundSettings.WorldVolume, value => soundSettings.WorldVolume = value);
            InitializeSlider(avatarsVolumeSlider, soundSettings.AvatarsVolume, value => soundSettings.AvatarsVolume = value);
            InitializeSlider(voicesVolumeSlider, soundSettings.VoicesVolume, value => soundSettings.VoicesVolume = value);
            InitializeSlider(backgroundSoundVolumeSlider, soundSettings.BackgroundSoundVolume, value => soundSettings.BackgroundSoundVolume = value);
            InitializeSlider(phoneVolumeSlider, soundSettings.PhoneVolume, value => soundSettings.PhoneVolume = value);
            InitializeSlider(musicVolumeSlider, soundSettings.MusicVolume, value => soundSettings.MusicVolume = value);

            // Initialize device dropdown
            InitializeDeviceDropdown();

            // Initialize mic visibility toggles
            InitializeMicVisibilityToggles();
        }

        /// <summary>
        /// A missing slider is skipped entirely. The range is fixed to 0..1 before initialValue is
        /// assigned, so the slider clamps a stored value outside it (1.4 shows as 1). The listener
        /// is added after the value is set, so setup itself writes nothing back.
        /// </summary>
        private void InitializeSlider(Slider slider, float initialValue, Action<float> onValueChanged)
        {
            if (slider == null) return;
            
            HapticTrigger(slider.gameObject);
            
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.value = initialValue;

            slider.onValueChanged.AddListener(value => onValueChanged(value));
        }
        
        /// <summary>
        /// Reuses the haptic component if the object already has one, otherwise adds it. Either way
        /// its hover and select settings are overwritten with intensities 0.5 and 1.0, so repeated
        /// calls leave one component with the same values.
        /// </summary>
        private void HapticTrigger(GameObject targetGameobject)
        {
            var HapticFeedback = targetGameobject.GetComponent<global::RENLELOR.Handler.XRUIHapticFeedback>();
            if (HapticFeedback == null) HapticFeedback = targetGameobject.AddComponent<global::RENLELOR.Handler.XRUIHapticFeedback>();
            HapticFeedback.OnHoverEnter = new global::RENLELOR.Handler.HapticSettings() {active = true, intensity = 0.5f};  
            HapticFeedback.OnSelectEnter = new global::RENLELOR.Handler.HapticSettings() {active = true, intensity = 1.0f};  
        }

        /// <summary>
        /// A missing dropdown is skipped. The deviceOptions list is captured by the listener, so a
        /// selected index maps into the names read here, not into devices connected later.
        /// </summary>
        private void InitializeDeviceDropdown()
        {
            if (deviceDropdown == null) return;
            HapticTrigger(deviceDropdown.gameObject);
            
            deviceDropdown.ClearOptions();
            var monoDevices = Microphone.devices;
            // With no microphones reported, the dropdown holds a single "Default" entry.
            List<string> deviceOptions = monoDevices.Length == 0 ? new List<string>() { "Default" } : monoDevices.ToList();

            deviceDropdown.AddOptions(deviceOptions);

            // Set current selection
            int currentIndex = deviceOptions.IndexOf(soundSettings.SelectedDevice);
            // An unknown saved device falls back to index 0. For example, saved "USB" with options
            // ["Mic A","Mic B"] gives IndexOf -1 and selects "Mic A". No listener exists yet, so
            // this fallback is not written into SelectedDevice.
            deviceDropdown.value = currentIndex >= 0 ? currentIndex : 0;

            // Add listener for changes
            deviceDropdown.onValueChanged.AddListener(index =>
            {
                soundSettings.SelectedDevice = deviceOptions[index];
            });
        }

        /// <summary>
        /// All three toggles are required; if any one is missing, none of them is wired.
        /// </summary>
        private void InitializeMicVisibilityToggles()
        {
            if (micAlwaysToggle == null || micWhenMutedToggle == null || micWhenActivityToggle == null) return;
            
            HapticTrigger(micAlwaysToggle.gameObject);
            HapticTrigger(micWhenMutedToggle.gameObject);
            HapticTrigger(micWhenActivityToggle.gameObject);
            
            // Set initial states
            micAlwaysToggle.isOn = soundSettings.MicIconVisibility == MicIconVisibility.Always;
            micWhenMutedToggle.isOn = soundSettings.MicIconVisibility == MicIconVisibility.WhenMuted;
            micWhenActivityToggle.isOn = soundSettings.MicIconVisibility == MicIconVisibility.WhenActivity;

            // Add listeners
            micAlwaysToggle.onValueChanged.AddListener(isOn => { if (isOn) soundSettings.MicIconVisibility = MicIconVisibility.Always; });
            micWhenMutedToggle.onValueChanged.AddListener(isOn => { if (isOn) soundSettings.MicIconVisibility = MicIconVisibility.WhenMuted; });
            micWhenActivityToggle.onValueChanged.AddListener(isOn => { if (isOn) soundSettings.MicIconVisibility = MicIconVisibility.WhenActivity; });
        }

        /// <summary>
        /// The passed settings are ignored; UpdateUI re-reads the cached soundSettings instance.
        /// </summary>
        private void OnSoundSettingsChanged(SoundSettings settings)
        {
            UpdateUI();
        }

        /// <summary>
        /// Each control is null-checked separately. Assigning value or isOn goes through the
        /// controls' normal setters, so a value that differs fires the listeners added during
        /// initialization, which write it back into soundSettings.
        /// </summary>
        private void UpdateUI()
        {
            if (masterVolumeSlider != null)
                masterVolumeSlider.value = soundSettings.MasterVolume;
            if (uiSoundVolumeSlider != null)
                uiSoundVolumeSlider.value = soundSettings.UISoundVolume;
            if (worldVolumeSlider != null)
                worldVolumeSlider.value = soundSettings.WorldVolume;
            if (avatarsVolumeSlider != null)
                avatarsVolumeSlider.value = soundSettings.AvatarsVolume;
            if (voicesVolumeSlider != null)
                voicesVolumeSlider.value = soundSettings.VoicesVolume;
            if (backgroundSoundVolumeSlider != null)
                backgroundSoundVolumeSlider.value = soundSettings.BackgroundSoundVolume;
            if (phoneVolumeSlider != null)
                phoneVolumeSlider.value = soundSettings.PhoneVolume;
            if (musicVolumeSlider != null)
                musicVolumeSlider.value = soundSettings.MusicVolume;

            // Update device dropdown
            if (deviceDropdown != null)
            {
                // The match is by option text, so a saved device missing from the options built in
                // InitializeDeviceDropdown selects index 0, either the first device or "Default".
                int index = deviceDropdown.options.FindIndex(opt => opt.text == soundSettings.SelectedDevice);
                deviceDropdown.value = index >= 0 ? index : 0;
            }

            // Update mic visibility toggles
            if (micAlwaysToggle != null)
                micAlwaysToggle.isOn = soundSettings.MicIconVisibility == MicIconVisibility.Always;
            if (micWhenMutedToggle != null)
                micWhenMutedToggle.isOn = soundSettings.MicIconVisibility == MicIconVisibility.WhenMuted;
            if (micWhenActivityToggle != null)
                micWhenActivityToggle.isOn = soundSettings.MicIconVisibility == MicIconVisibility.WhenActivity;
        }
    }
}
