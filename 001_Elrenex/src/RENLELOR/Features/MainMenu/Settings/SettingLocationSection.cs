/*
 * Binds the language, country and timezone dropdowns to the shared LocationSettings object. Awake
 * fetches the settings from the injected GlobalSettingsManager and subscribes to change notices.
 * Start fills the dropdowns, attaches listeners that write the chosen index into LocationSettings,
 * and then shows the current values. Each change notice re-runs UpdateUIFromSettings, which uses
 * SetValueWithoutNotify so the listeners do not fire. Setup is empty, so all wiring rests on
 * Unity's Awake and Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RENLELOR.Handler;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using TMPro;
using VContainer;

namespace RENLELOR.Features.MainMenu.Settings {
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingLocationSection : SettingSection {
        [Inject] private GlobalSettingsManager _globalSettingsManager;

        [Header("Location UI Components")]
        [SerializeField] private TMP_Dropdown _languageDropdown;
        [SerializeField] private TMP_Dropdown _countryDropdown;
        [SerializeField] private TMP_Dropdown _timezoneDropdown;

        private LocationSettings _locationSettings;

        /// <summary>
        /// Either null check returns before subscribing, so the section then never hears later
        /// changes.
        /// </summary>
        private void Awake() {
            if (_globalSettingsManager == null) {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingLocationSheet.");
                return;
            }

            _locationSettings = _globalSettingsManager.GetLocationSettings();
            if (_locationSettings == null) {
                LogHelper.LogError("LocationSettings is null in GlobalSettingsManager.");
                return;
            }

            _locationSettings.Subscribe(OnLocationSettingsChanged);
        }

        /// <summary>
        /// Unity runs Start after Awake, so _locationSettings has already been fetched when the
        /// dropdowns are filled.
        /// </summary>
        private void Start() {
            InitializeUIComponents();
        }

        private void OnDestroy() {
            if (_locationSettings != null) {
                _locationSettings.Unsubscribe(OnLocationSettingsChanged);
            }
        }

        private void InitializeUIComponents() {
            if (_languageDropdown != null) {
                _languageDropdown.ClearOptions();
                _languageDropdown.AddOptions(new List<string> {
                    "English",
                    "Việt Nam"
                });
                SetupHapticFeedback(_languageDropdown.gameObject);
                // Index 0 maps to en_US and index 1 to vi_VN; any other index keeps the en_US
                // default.
                _languageDropdown.onValueChanged.AddListener((value) => {
                    CultureCodes culture = CultureCodes.en_US;
                    switch (value) {
                        case 0: culture = CultureCodes.en_US; break;
                        case 1: culture = CultureCodes.vi_VN; break;
                    }

                    _locationSettings.Language = culture;
                });
            }

            if (_countryDropdown != null) {
                _countryDropdown.ClearOptions();
                _countryDropdown.AddOptions(new List<string> {
                    "Unknown",
                    "United States",
                    "United Kingdom",
                    "Canada",
                    "Australia",
                    "Japan",
                    "Germany",
                    "France"
                });
                SetupHapticFeedback(_countryDropdown.gameObject);
                _countryDropdown.onValueChanged.AddListener((value) => {
                    // The index is cast directly to CountryType, so the option order must follow
                    // that enum's values.
                    _locationSettings.Country = (CountryType)value;
                });
            }

            if (_timezoneDropdown != null) {
                _timezoneDropdown.ClearOptions();
                _timezoneDropdown.AddOptions(new List<string> {
                    "UTC",
                    "UTC-12:00",
                    "UTC-11:00",
                    "UTC-10:00",
                    "UTC-09:00",
                    "UTC-08:00",
                    "UTC-07:00",
                    "UTC-06:00",
                    "UTC-05:00",
                    "UTC+00:00",
                    "UTC+01:00",
                    "UTC+02:00",
                    "UTC+03:00",
                    "UTC+07:00",
                    "UTC+08:00",
                    "UTC+09:00",
                    "UTC+10:00",
                    "UTC+12:00"
                });
                SetupHapticFeedback(_timezoneDropdown.gameObject);
                _timezoneDropdown.onValueChanged.AddListener((value) => {
                    // The index is cast directly to TimezoneType, so the list order must follow
                    // that enum's values, not clock order.
                    _locationSettings.Timezone = (TimezoneType)value;
                });
            }

            // Runs after the options are added so the stored values select existing entries.
            UpdateUIFromSettings();
        }

        /// <summary>
        /// Reuses an existing XRUIHapticFeedback or adds one, then sets hover strength 0.5 and
        /// select strength 1.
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

        /// <summary>
        /// Reverses the listeners' casts: each enum's integer value is used as the dropdown index.
        /// </summary>
        private void UpdateUIFromSettings() {
            if (_languageDropdown != null) {
                _languageDropdown.SetValueWithoutNotify((int)_locationSettings.Language);
            }

            if (_countryDropdown != null) {
                _countryDropdown.SetValueWithoutNotify((int)_locationSettings.Country);
            }

            if (_timezoneDropdown != null) {
                 _timezoneDropdown.SetValueWithoutNotify((int)_locationSettings.Timezone);
            }
        }

        /// <summary>
        /// Any LocationSettings change, including one made through these dropdowns, redraws all
        /// three controls.
        /// </summary>
        private void OnLocationSettingsChanged(LocationSettings settings) {
            UpdateUIFromSettings();
        }

        /// <summary>
        /// Left empty; this section's initialization runs from Awake and Start.
        /// </summary>
        public override void Setup() {
        }
    }
}
