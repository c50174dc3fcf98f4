/*
 * Holds the venue's light values. GlobalSettingsManager overwrites them through UpdateLightSetting
 * and restores its Awake snapshot in UnRegisterAllLightContributions. Light is not a per-user
 * setting, so it is never saved or loaded per user.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings.Light
{
    /// <summary>
    /// Ambient and directional light of the current venue; colours are HTML strings, empty for unset.
    /// </summary>
    public class LightSettings : SettingsBase<LightSettings>
    {
        [SerializeField, JsonProperty] private float _ambientIntensity = 1f;
        /// <summary>
        /// Colours stay as strings here; this class does no parsing, so any check of the HTML
        /// format falls to the reader.
        /// </summary>
        [SerializeField, JsonProperty] private string _ambientColor = "";
        [SerializeField, JsonProperty] private float _directionalLightIntensity = 1f;
        [SerializeField, JsonProperty] private string _directionalLightColor = "";

        public float AmbientIntensity { get => _ambientIntensity; set => Set(ref _ambientIntensity, value); }
        public string AmbientColor { get => _ambientColor; set => Set(ref _ambientColor, value); }
        public float DirectionalLightIntensity { get => _directionalLightIntensity; set => Set(ref _directionalLightIntensity, value); }
        public string DirectionalLightColor { get => _directionalLightColor; set => Set(ref _directionalLightColor, value); }
    }
}
