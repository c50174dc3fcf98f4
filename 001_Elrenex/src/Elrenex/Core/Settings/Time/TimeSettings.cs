using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings.Time
{
    /// <summary>
    /// Day clock of the current venue: CurrentTime runs from 0 to DayLength seconds, 0 being midnight.
    /// </summary>
    public class TimeSettings : SettingsBase<TimeSettings>
    {
        [SerializeField, JsonProperty] private bool _isDynamic;
        [SerializeField, JsonProperty] private float _dayLength;
        [SerializeField, JsonProperty] private float _currentTime;

        public bool IsDynamic { get => _isDynamic; set => Set(ref _isDynamic, value); }
        public float DayLength { get => _dayLength; set => Set(ref _dayLength, value); }
        public float CurrentTime { get => _currentTime; set => Set(ref _currentTime, value); }

        /// <summary>
        /// Daylight from 0 at midnight to 1 at noon; 1 when no day length is set.
        /// </summary>
        public float IntensityFactor => _dayLength > 0f
            ? 0.5f - 0.5f * Mathf.Cos(2f * Mathf.PI * _currentTime / _dayLength)
            : 1f;
    }
}
