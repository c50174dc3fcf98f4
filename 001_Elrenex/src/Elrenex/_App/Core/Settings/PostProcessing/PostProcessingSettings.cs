/*
 * Holds bloom values and an on/off switch for post-processing in private fields that both Unity's
 * serializer and Json.NET read. Every public setter passes through the inherited Set.
 */
using Elrenex.Core.Settings;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex._App.Core.Settings.PostProcessing
{
    /// <summary>
    /// Bloom of the current venue.
    /// </summary>
    public class PostProcessingSettings : SettingsBase<PostProcessingSettings>
    {
        [SerializeField, JsonProperty] private bool _isUsePostProcessing;
        [SerializeField, JsonProperty] private float _bloomIntensity;
        [SerializeField, JsonProperty] private float _bloomThreshold;
        [SerializeField, JsonProperty] private float _bloomRadius;

        /// <summary>
        /// Getters read the field directly, while writes hand Set a reference to the backing field,
        /// so whatever Set does on a change applies to all four properties alike.
        /// </summary>
        public bool IsUsePostProcessing { get => _isUsePostProcessing; set => Set(ref _isUsePostProcessing, value); }
        public float BloomIntensity { get => _bloomIntensity; set => Set(ref _bloomIntensity, value); }
        public float BloomThreshold { get => _bloomThreshold; set => Set(ref _bloomThreshold, value); }
        public float BloomRadius { get => _bloomRadius; set => Set(ref _bloomRadius, value); }
    }
}
