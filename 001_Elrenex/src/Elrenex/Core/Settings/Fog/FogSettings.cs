/*
 * Holds the current venue's fog. GlobalSettingsManager.UpdateFogSetting copies these values into
 * its own instance by a JSON round trip and then notifies subscribers. Fog is not among the
 * per-user settings and has no Awake snapshot, so it is never saved per user or put back by
 * ResetToDefault.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings.Fog
{
    /// <summary>
    /// Fog of the current venue. FogMode: 0 linear, 1 exponential, 2 exponential squared.
    /// </summary>
    public class FogSettings : SettingsBase<FogSettings>
    {
        [SerializeField, JsonProperty] private bool _isUseFog;
        [SerializeField, JsonProperty] private int _fogMode;
        [SerializeField, JsonProperty] private string _fogColor = "";
        [SerializeField, JsonProperty] private float _fogDensity;
        [SerializeField, JsonProperty] private float _fogStart;
        /// <summary>
        /// A fresh asset starts with FogStart 0 and FogEnd 300, so its start and end are not equal.
        /// </summary>
        [SerializeField, JsonProperty] private float _fogEnd = 300f;

        public bool IsUseFog { get => _isUseFog; set => Set(ref _isUseFog, value); }
        public int FogMode { get => _fogMode; set => Set(ref _fogMode, value); }
        public string FogColor { get => _fogColor; set => Set(ref _fogColor, value); }
        public float FogDensity { get => _fogDensity; set => Set(ref _fogDensity, value); }
        public float FogStart { get => _fogStart; set => Set(ref _fogStart, value); }
        public float FogEnd { get => _fogEnd; set => Set(ref _fogEnd, value); }
    }
}
