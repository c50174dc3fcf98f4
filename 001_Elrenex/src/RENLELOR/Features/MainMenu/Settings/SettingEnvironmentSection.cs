/*
 * Exposes the environment settings from GlobalSettingsManager as bindable properties for
 * UnityWeld, plus an intensity dropdown whose options are built from the effect intensity names.
 * Setup must run after injection. It first fills the dropdown options, then copies fog density,
 * the effect flag and the intensity index into the properties. Each property raises
 * PropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using RENLELOR.Handler;
using TMPro;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class SettingEnvironmentSection : SettingSection, INotifyPropertyChanged
    {
        [SerializeField] private TMP_Dropdown _intensityDropdown;
        
        [Inject]
        private readonly GlobalSettingsManager _globalSettingsManager;

        private float _valueFogSlider;
        private bool _isOnUseEffect;
        private int _valueIntensityDropDown;

        public override void Setup()
        {
            // Options are added before the index is assigned, so the bound index points at an
            // existing entry.
            InitializeUIComponents();
            
            // Assigning through the properties rather than the fields is what raises
            // PropertyChanged for the bindings.
            ValueSlider = _globalSettingsManager.GetEnvironmentSettings().FogDensity;
            IsOnUseEffect = _globalSettingsManager.GetEnvironmentSettings().UseEffect;
            ValueIntensityDropDown = (int)_globalSettingsManager.GetEnvironmentSettings().Intensity;
            // The caption comes from the enum name, which matches the option label because the
            // options were built from the same names. For example, Medium shows "Medium".
            _intensityDropdown.captionText.text = _globalSettingsManager.GetEnvironmentSettings().Intensity.ToString();
        }
        
        private void InitializeUIComponents()
        {
            if (_intensityDropdown != null)
            {
                _intensityDropdown.ClearOptions();
                // The position of each name here is the index ValueIntensityDropDown holds, so the
                // order must follow the integer values of EffectIntensityLevel.
                _intensityDropdown.AddOptions(new List<string> { EffectIntensityLevel.Off.ToString(), EffectIntensityLevel.Medium.ToString(), EffectIntensityLevel.High.ToString()  });
                SetupHapticFeedback(_intensityDropdown.gameObject);
            }
        }
        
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
        
        [Binding]
        public float ValueSlider
        {
            get => _valueFogSlider;
            set
            {
                // Skips notification when the value is unchanged, so assigning the same fog
                // density raises no event. The float comparison is exact.
                if (Equals(_valueFogSlider, value))
                {
                    return;
                }

                _valueFogSlider = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsOnUseEffect
        {
            get => _isOnUseEffect;
            set
            {
                if (Equals(_isOnUseEffect, value))
                {
                    return;
                }

                _isOnUseEffect = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public int ValueIntensityDropDown
        {
            get => _valueIntensityDropDown;
            set
            {
                if (Equals(_valueIntensityDropDown, value))
                {
                    return;
                }

                _valueIntensityDropDown = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Raised by each property setter with that property's name; the bindings listen to it to
        /// refresh their views.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The property name arrives through CallerMemberName, for example "ValueSlider" when
            // called from that setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic form of the setters above. It returns false and raises nothing when the default
        /// comparer finds the values equal; otherwise it stores the value, notifies and returns
        /// true.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
