/*
 * Stores the user's environment preferences in private fields that both Unity and Json.NET
 * serialize, behind properties whose setters go through Set from SettingsBase.
 * GlobalSettingsManager saves, loads and resets this asset per user.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's environment preferences: fog density, weather effects and their intensity.
    /// </summary>
    public class EnvironmentSettings : SettingsBase<EnvironmentSettings>
    {
        /// <summary>
        /// These initializers are only the values of an asset created at runtime; ResetToDefault
        /// restores whatever the asset held when GlobalSettingsManager woke.
        /// </summary>
        [SerializeField, JsonProperty] private float _fogDensity = 0.5f;
        [SerializeField, JsonProperty] private bool _useEffect = true;
        [SerializeField, JsonProperty] private EffectIntensityLevel _intensity = EffectIntensityLevel.Medium;

        public float FogDensity { get => _fogDensity; set => Set(ref _fogDensity, value); }
        public bool UseEffect { get => _useEffect; set => Set(ref _useEffect, value); }
        public EffectIntensityLevel Intensity { get => _intensity; set => Set(ref _intensity, value); }
    }
}
