/*
 * Connects a fog slider, an effect toggle and an intensity dropdown to the EnvironmentSettings
 * object from the injected GlobalSettingsManager. Awake fetches the settings and subscribes to
 * their change notification; OnDestroy releases that subscription. Start then fills the controls
 * from the settings and attaches listeners that write edits back. Later changes made elsewhere
 * reach the controls through UpdateUIFromSettings. If the manager or the settings are missing,
 * Awake logs an error and returns without subscribing.
 */
using System;
using System.Collections.Generic;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using TORREBEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VContainer;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Panels.SettingPanel.Sheets
{
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class SettingEnvironmentSheet : Sheet
    {
        [Header("Environment UI Components")]
        [SerializeField] private Slider _fogSlider;
        [SerializeField] private Toggle _useEffectToggle;
        [SerializeField] private TMP_Dropdown _intensityDropdown;

        private EnvironmentSettings _environmentSettings;
        
        [Inject] private GlobalSettingsManager _globalSettingsManager;

        private void Awake()
        {
            if (_globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingEnvironmentSheet.");
                return;
            }

            _environmentSettings = _globalSettingsManager.GetEnvironmentSettings();
            if (_environmentSettings == null)
            {
                LogHelper.LogError("EnvironmentSettings is null in GlobalSettingsManager.");
                return;
            }

            // Subscribing in Awake rather than OnEnable keeps the controls tracking changes even
            // while the sheet is disabled, until it is destroyed.
            _environmentSettings.Subscribe(OnEnvironmentSettingsChanged);
        }

        private void Start()
        {
            InitializeUIComponents();
        }

        private void OnDestroy()
        {
            if (_environmentSettings != null)
            {
                _environmentSettings.Unsubscribe(OnEnvironmentSettingsChanged);
            }
        }

        private void InitializeUIComponents()
        {
            // Values are pushed before any listener exists, so the initial fill writes nothing
            // back.
            UpdateUIFromSettings();

            // ตั้งค่า Fog Slider
            if (_fogSlider != null)
            {
                _fogSlider.minValue = 0f;
                _fogSlider.maxValue = 1f;
                SetupHapticFeedback(_fogSlider.gameObject);
                _fogSlider.onValueChanged.AddListener(value => _environmentSettings.FogDensity = value);
            }

            // ตั้งค่า Use Effect Toggle
            if (_useEffectToggle != null)
            {
                SetupHapticFeedback(_useEffectToggle.gameObject);
                _useEffectToggle.onValueChanged.AddListener(value => _environmentSettings.UseEffect = value);
            }

            // ตั้งค่า Intensity Dropdown
            if (_intensityDropdown != null)
            {
                // The options are rebuilt after UpdateUIFromSettings already set the index, so
                // SetValueWithoutNotify restores the index against the new options without firing
                // any listener.
                _intensityDropdown.ClearOptions();
                _intensityDropdown.AddOptions(new List<string> { "Low", "Medium", "High" });
                // The index is the enum's int value, so the option order must match
                // EffectIntensityLevel's numbering. For example, a stored value of 2 selects
                // "High" only if High is 2. The listener on the next lines casts back the same
                // way.
                _intensityDropdown.SetValueWithoutNotify((int)_environmentSettings.Intensity);
                SetupHapticFeedback(_intensityDropdown.gameObject);
                _intensityDropdown.onValueChanged.AddListener(value => _environmentSettings.Intensity = (EffectIntensityLevel)value);
            }
        }

        /// <summary>
        /// Adds the haptic component or reuses an existing one, then sets hover intensity 0.5 and
        /// select intensity 1.0. A null target is ignored.
        /// </summary>
        private void SetupHapticFeedback(GameObject targetGameObject)
        {
            if (targetGameObject == null) return;

            var hapticFeedback = targetGameObject.GetComponent<global::RENLELOR.Handler.XRUIHapticFeedback>();
            if (hapticFeedback == null)
                hapticFeedback = targetGameObject.AddComponent<global::RENLELOR.Handler.XRUIHapticFeedback>();

            hapticFeedback.OnHoverEnter = new global::RENLELOR.Handler.HapticSettings { active = true, intensity = 0.5f };
            hapticFeedback.OnSelectEnter = new global::RENLELOR.Handler.HapticSettings { active = true, intensity = 1.0f };
        }

        /// <summary>
        /// Assignments go through the controls' normal setters, so a value that differs fires the
        /// listeners from InitializeUIComponents, which write that value back into
        /// _environmentSettings.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            if (_fogSlider != null)
                _fogSlider.value = _environmentSettings.FogDensity;

            if (_useEffectToggle != null)
                _useEffectToggle.isOn = _environmentSettings.UseEffect;

            if (_intensityDropdown != null)
                _intensityDropdown.value = (int)_environmentSettings.Intensity;
        }

        /// <summary>
        /// The argument is ignored; the controls are refreshed from the cached settings instance.
        /// </summary>
        private void OnEnvironmentSettingsChanged(EnvironmentSettings settings)
        {
            UpdateUIFromSettings();
        }
    }
}
