/*
 * Holds the user's sound choices in serialized fields behind Set-based properties, alongside
 * runtime state: the default volume, the source prefab, the UI clip list, a cache of clips added
 * by key, and the microphone amplifier handed in. GlobalSettingsManager saves, loads and resets
 * the asset per user and offers change subscriptions for it. The clip cache is filled by
 * AddLoadedAudioClip and read by LoadAudioClipByKey.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Photon.Voice.Unity.UtilityScripts;
using UnityEngine;

namespace Elrenex.Core.Settings.Sound
{
    /// <summary>
    /// Volumes of the mixer channels (0..1), the microphone and the mic icon, plus the UI clips and
    /// the background clips loaded at runtime by resource key.
    /// </summary>
    public class SoundSettings : SettingsBase<SoundSettings>
    {
        public float VolumeDefault = 0.8f;
        public AudioSource AudioSourcePrefab;
        /// <summary>Indexed by UISoundType.</summary>
        public List<AudioClip> AudioClips = new();

        [SerializeField, JsonProperty] private float _masterVolume = 0.8f;
        [SerializeField, JsonProperty] private float _uiSoundVolume = 0.8f;
        [SerializeField, JsonProperty] private float _worldVolume = 0.8f;
        [SerializeField, JsonProperty] private float _avatarsVolume = 0.8f;
        [SerializeField, JsonProperty] private float _voicesVolume = 0.8f;
        [SerializeField, JsonProperty] private float _backgroundSoundVolume = 0.8f;
        /// <summary>
        /// Unlike its neighbours this field has no Volume suffix, and its JSON key follows the
        /// field name as it stands.
        /// </summary>
        [SerializeField, JsonProperty] private float _environment = 0.8f;
        [SerializeField, JsonProperty] private float _phoneVolume = 0.8f;
        [SerializeField, JsonProperty] private float _notificationVolume = 0.8f;
        [SerializeField, JsonProperty] private float _musicVolume = 0.8f;
        /// <summary>
        /// Default is the same value SetMic stores for a null or empty device name.
        /// </summary>
        [SerializeField, JsonProperty] private string _selectedDevice = "Default";
        [SerializeField, JsonProperty] private MicIconVisibility _micIconVisibility = MicIconVisibility.ALWAYS;

        /// <summary>
        /// Has neither SerializeField nor JsonProperty, so it is never saved and starts empty in
        /// every new instance.
        /// </summary>
        private readonly Dictionary<string, AudioClip> _loadedAudioClips = new();
        /// <summary>
        /// Stored by MicAmplifier; not serialized.
        /// </summary>
        private MicAmplifier _micAmplifier;

        public float MasterVolume { get => _masterVolume; set => Set(ref _masterVolume, value); }
        public float UISoundVolume { get => _uiSoundVolume; set => Set(ref _uiSoundVolume, value); }
        public float WorldVolume { get => _worldVolume; set => Set(ref _worldVolume, value); }
        public float AvatarsVolume { get => _avatarsVolume; set => Set(ref _avatarsVolume, value); }
        public float VoicesVolume { get => _voicesVolume; set => Set(ref _voicesVolume, value); }
        public float BackgroundSoundVolume { get => _backgroundSoundVolume; set => Set(ref _backgroundSoundVolume, value); }
        public float Environment { get => _environment; set => Set(ref _environment, value); }
        public float PhoneVolume { get => _phoneVolume; set => Set(ref _phoneVolume, value); }
        public float NotificationVolume { get => _notificationVolume; set => Set(ref _notificationVolume, value); }
        public float MusicVolume { get => _musicVolume; set => Set(ref _musicVolume, value); }
        public string SelectedDevice { get => _selectedDevice; set => Set(ref _selectedDevice, value); }
        public MicIconVisibility MicIconVisibility { get => _micIconVisibility; set => Set(ref _micIconVisibility, value); }

        /// <summary>
        /// Selects the microphone device by name; an empty name selects "Default".
        /// </summary>
        public void SetMic(string deviceName)
        {
            // Goes through the property so the change takes the Set path; both null and empty
            // input become Default.
            SelectedDevice = string.IsNullOrEmpty(deviceName) ? "Default" : deviceName;
        }

        /// <summary>
        /// Keeps the voice amplifier of the current runner so it follows these settings.
        /// </summary>
        public void MicAmplifier(MicAmplifier micAmplifier)
        {
            // Replaces any amplifier stored earlier; null is stored as it is given.
            _micAmplifier = micAmplifier;
        }

        public void AddLoadedAudioClip(string key, AudioClip clip)
        {
            // Null or empty keys and null or destroyed clips are ignored; a repeated key replaces
            // the earlier clip.
            if (!string.IsNullOrEmpty(key) && clip != null)
                _loadedAudioClips[key] = clip;
        }

        public AudioClip LoadAudioClipByKey(string key)
        {
            // Checking for null first matters because Dictionary.TryGetValue throws on a null key;
            // an unknown key returns null.
            return key != null && _loadedAudioClips.TryGetValue(key, out var clip) ? clip : null;
        }
    }
}
