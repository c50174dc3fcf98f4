/*
 * Stores the user's VR body mode and height in serialized fields behind Set-based properties,
 * saved and loaded per user by GlobalSettingsManager.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's VR body mode and calibrated height in metres.
    /// </summary>
    public class TrackingIKSettings : SettingsBase<TrackingIKSettings>
    {
        public enum VRMode
        {
            HMDOnly,
            Seated
        }

        /// <summary>
        /// A fresh asset starts in HMDOnly at 1.7; neither setter checks its value.
        /// </summary>
        [SerializeField, JsonProperty] private VRMode _currentVRMode = VRMode.HMDOnly;
        [SerializeField, JsonProperty] private float _height = 1.7f;

        public VRMode CurrentVRMode { get => _currentVRMode; set => Set(ref _currentVRMode, value); }
        public float Height { get => _height; set => Set(ref _height, value); }
    }
}
