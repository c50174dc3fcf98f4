/*
 * Holds accessibility preferences in private fields that both Unity (SerializeField) and Json.NET
 * (JsonProperty) serialize, so inspector values and JSON files share one storage. Properties read
 * the fields directly and write through the base class's Set.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's haptics per kind of event (intensity 0..1), screen brightness, bloom and text size.
    /// </summary>
    public class AccessibilitySettings : SettingsBase<AccessibilitySettings>
    {
        /// <summary>
        /// Each haptic kind is a pair, an on/off switch plus an intensity defaulting to 0.5;
        /// switching a kind off keeps its stored intensity.
        /// </summary>
        [SerializeField, JsonProperty] private bool _uiHapticEnabled = true;
        /// <summary>
        /// JsonProperty without a name uses the field name, so the JSON keys are
        /// "_uiHapticIntensity" and the like; renaming a field leaves old saved values unread.
        /// </summary>
        [SerializeField, JsonProperty] private float _uiHapticIntensity = 0.5f;
        [SerializeField, JsonProperty] private bool _gameEventsHapticEnabled = true;
        [SerializeField, JsonProperty] private float _gameEventsHapticIntensity = 0.5f;
        [SerializeField, JsonProperty] private bool _avatarInteractionHapticEnabled = true;
        [SerializeField, JsonProperty] private float _avatarInteractionHapticIntensity = 0.5f;
        [SerializeField, JsonProperty] private bool _interactionsHapticEnabled = true;
        [SerializeField, JsonProperty] private float _interactionsHapticIntensity = 0.5f;
        [SerializeField, JsonProperty] private bool _notificationHapticEnabled = true;
        [SerializeField, JsonProperty] private float _notificationHapticIntensity = 0.5f;
        /// <summary>
        /// These three default to 1f.
        /// </summary>
        [SerializeField, JsonProperty] private float _screenBrightness = 1f;
        [SerializeField, JsonProperty] private float _bloomIntensity = 1f;
        [SerializeField, JsonProperty] private float _textSize = 1f;

        /// <summary>
        /// Every setter passes its field by ref to Set, so change handling lives in SettingsBase
        /// and is the same for all properties.
        /// </summary>
        public bool UIHapticEnabled { get => _uiHapticEnabled; set => Set(ref _uiHapticEnabled, value); }
        /// <summary>
        /// Nothing in this class clamps intensities; a value outside 0..1 goes to Set unchanged.
        /// </summary>
        public float UIHapticIntensity { get => _uiHapticIntensity; set => Set(ref _uiHapticIntensity, value); }
        public bool GameEventsHapticEnabled { get => _gameEventsHapticEnabled; set => Set(ref _gameEventsHapticEnabled, value); }
        public float GameEventsHapticIntensity { get => _gameEventsHapticIntensity; set => Set(ref _gameEventsHapticIntensity, value); }
        public bool AvatarInteractionHapticEnabled { get => _avatarInteractionHapticEnabled; set => Set(ref _avatarInteractionHapticEnabled, value); }
        public float AvatarInteractionHapticIntensity { get => _avatarInteractionHapticIntensity; set => Set(ref _avatarInteractionHapticIntensity, value); }
        public bool InteractionsHapticEnabled { get => _interactionsHapticEnabled; set => Set(ref _interactionsHapticEnabled, value); }
        public float InteractionsHapticIntensity { get => _interactionsHapticIntensity; set => Set(ref _interactionsHapticIntensity, value); }
        public bool NotificationHapticEnabled { get => _notificationHapticEnabled; set => Set(ref _notificationHapticEnabled, value); }
        public float NotificationHapticIntensity { get => _notificationHapticIntensity; set => Set(ref _notificationHapticIntensity, value); }
        public float ScreenBrightness { get => _screenBrightness; set => Set(ref _screenBrightness, value); }
        public float BloomIntensity { get => _bloomIntensity; set => Set(ref _bloomIntensity, value); }
        public float TextSize { get => _textSize; set => Set(ref _textSize, value); }
    }
}
