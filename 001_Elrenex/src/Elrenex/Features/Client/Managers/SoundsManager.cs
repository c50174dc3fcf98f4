/*
 * Routes game audio through an AudioMixer, with one AudioSource per AudioMixerType, and drives the
 * mixer's exposed volume parameters from SoundSettings. Start applies the default volume to all
 * nine types. After that, OnSettingsChanged pushes per-type volumes through ApplyVolumes. Sources
 * are created on demand by SetupAudioSource and registered by SetMixer. PlayOneShot, OnPlaySound,
 * StopAudioSource and ClearData all look sources up in that same dictionary. Background clips are
 * downloaded by resource key into SoundSettings, and OnPlaySound later looks them up by that key,
 * so a download has to finish before its clip can play.
 */
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings.Sound;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;
using VContainer;
namespace Elrenex.Features.Client.Managers
{
    public class SoundsManager : MonoBehaviour
    {
        [Inject] ProcessingManagerForDownload _processingManagerForDownload;
        [Inject] ProcessingManagerForComponent _processingManagerForComponent;
        [SerializeField] private SoundSettings _soundSettings;
        [SerializeField] private AudioMixer _audioMixer;
        /// <summary>
        /// Holds at most one source per mixer type. Only UISoundEffects is created in OnEnable; any
        /// other type has to be set up by a caller before it can play.
        /// </summary>
        private Dictionary<AudioMixerType, AudioSource> _audioSources = new();
        /// <summary>
        /// Each name is used in two places: as the group name searched in the mixer, and as the
        /// exposed parameter name passed to SetFloat.
        /// </summary>
        private readonly Dictionary<AudioMixerType, string> _mixerNameByType = new()
        {
            { AudioMixerType.MASTER, "Master" },
            { AudioMixerType.UISoundEffects, "UISoundEffects" },
            { AudioMixerType.WORLD, "World" },
            { AudioMixerType.AVATARS, "Avatars" },
            { AudioMixerType.VOICES, "Voices" },
            { AudioMixerType.BackgroundSound, "BackgroundSound" },
            { AudioMixerType.ENVIRONMENTS, "Environments" },
            { AudioMixerType.Notifications , "Notifications" },
            { AudioMixerType.MUSIC, "Music" },
        };
        [ContextMenu("TestSoundDownload")]
        public void TestSoundDownload()
        {
            var rsourceData = new ResourceData
            {
                key = "@elrenex:torrebex/testsound",
                version = "1"
            };
            // The task is not awaited; the call returns before the download finishes.
            DownloadSoundBg(rsourceData);
        }
        public async Task DownloadSoundBg(ResourceData resource)
        {


            // Status is set to SETTING_UP before the download and SETUP_DONE after it, with
            // "load_" plus the key as the second argument. The clip is then stored in
            // SoundSettings under the resource key.
            string savePath = await GlobalHelper.GetSavePath(resource.key, resource.version);
            _processingManagerForComponent.UpdateStatus(resource.key, "load_" + resource.key, WorldObjectStatus.SETTING_UP);
            var audioClip = await _processingManagerForDownload.DownloadAudioClipsByResourceKey(resource.key, savePath);
            _processingManagerForComponent.UpdateStatus(resource.key,"load_"+ resource.key, WorldObjectStatus.SETUP_DONE);

            LogHelper.LogWarning($"[DownloadSoundBg] AudioClip loaded: {audioClip.name} {audioClip.length} seconds");
            _soundSettings.AddLoadedAudioClip(resource.key, audioClip);
        }
        private void Start()
        {
            // Sets every type to the same default level before any saved settings arrive, then
            // selects the configured microphone.
            SetVolumeDefault();
            _soundSettings.SetMic(_soundSettings.SelectedDevice);
        }

        public void SetVolumeDefault()
        {
            if (_soundSettings != null)
            {
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.MASTER);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.UISoundEffects);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.WORLD);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.AVATARS);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.VOICES);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.BackgroundSound);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.ENVIRONMENTS);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.Notifications);
                SetMixerVolume(_soundSettings.VolumeDefault, AudioMixerType.MUSIC);
            }
        }

        private void OnEnable()
        {
            SetupAudioSource(AudioMixerType.UISoundEffects);
            _soundSettings.OnSettingsChanged += ApplyVolumes;

        }

        private void OnDisable()
        {
            if (_soundSettings != null)
            {
                _soundSettings.OnSettingsChanged -= ApplyVolumes;
            }
        }

        /// <summary>
        /// Does nothing when no prefab is configured or the type already has a source, so repeated
        /// calls are harmless. Without a parent, the new source goes under this object and is named
        /// after the type.
        /// </summary>
        public void SetupAudioSource(AudioMixerType mixerType, Transform parent = null)
        {
            if (_soundSettings.AudioSourcePrefab == null)
            {
                return;
            }

            if (_audioSources.ContainsKey(mixerType))
            {
                return;
            }
            var audioSource = Instantiate(_soundSettings.AudioSourcePrefab, parent != null ? parent : this.transform);
            audioSource.gameObject.name = mixerType.ToString();
            SetMixer(audioSource, mixerType);
        }
        /// <summary>
        /// The source is registered even when no mixer group is found, and it replaces any earlier
        /// source of that type.
        /// </summary>
        public void SetMixer(AudioSource audioSource, AudioMixerType mxType)
        {
            var mixer = GetMixer(mxType);
            if (mixer != null)
            {
                audioSource.outputAudioMixerGroup = mixer;
            }
            else
            {
                LogHelper.LogError($"No mixer group found for {mxType}");
            }

            _audioSources[mxType] = audioSource;
        }
        public AudioMixerGroup GetMixer(AudioMixerType mxType)
        {
            if (_mixerNameByType.TryGetValue(mxType, out var groupName))
            {
                // Returns the first group that matches the name; if nothing matches, the result is
                // null.
                var groups = _audioMixer.FindMatchingGroups(groupName);
                if (groups.Length > 0)
                    return groups[0];
            }

            return null;
        }

        public void ApplyVolumes(SoundSettings soundSettings)
        {
            SetMixerVolume(soundSettings.MasterVolume, AudioMixerType.MASTER);
            SetMixerVolume(soundSettings.UISoundVolume, AudioMixerType.UISoundEffects);
            SetMixerVolume(soundSettings.WorldVolume, AudioMixerType.WORLD);
            SetMixerVolume(soundSettings.AvatarsVolume, AudioMixerType.AVATARS);
            SetMixerVolume(soundSettings.VoicesVolume, AudioMixerType.VOICES);
            SetMixerVolume(soundSettings.BackgroundSoundVolume, AudioMixerType.BackgroundSound);
            SetMixerVolume(soundSettings.Environment, AudioMixerType.ENVIRONMENTS);
            SetMixerVolume(soundSettings.NotificationVolume, AudioMixerType.Notifications);
            SetMixerVolume(soundSettings.MusicVolume, AudioMixerType.MUSIC);
        }

        /// <summary>
        /// Maps volume linearly to decibels and clamps the result to [-80, 20]. Example: 0 gives
        /// -80, 0.8 gives 0, 1 gives 20, and 1.5 gives 70, which is clamped to 20.
        /// </summary>
        private void SetMixerVolume(float volume, AudioMixerType mixerType)
        {
            if (_mixerNameByType.TryGetValue(mixerType, out var mixerName))
            {
                float volumeDb = -80f + (volume * 100);
                volumeDb = Mathf.Clamp(volumeDb, -80, 20);
                _audioMixer.SetFloat(mixerName, volumeDb);
            }
            else
            {
                LogHelper.LogError($"MixerType not found: {mixerType}");
            }
        }
        public void PlayOneShot(UISoundType uiSoundType, AudioMixerType audioMixerType)
        {
            // The enum value is used as a list index. Example: a type with value 3 needs Count of
            // at least 4.
            if (_soundSettings.AudioClips == null || _soundSettings.AudioClips.Count <= (int)uiSoundType)
            {
                LogHelper.LogError($"AudioClip list is not properly set up for UISoundType: {uiSoundType}");
                return;
            }
            AudioClip uiSoundClip = _soundSettings.AudioClips[(int)uiSoundType];

            if (uiSoundClip == null)
            {
                LogHelper.LogError($"AudioClip is null for UISoundType: {uiSoundType}");
                return;
            }

            if (_audioSources.TryGetValue(audioMixerType, out AudioSource audioSource))
            {
                audioSource.clip = uiSoundClip;
                audioSource.PlayOneShot(uiSoundClip);
            }
            else
            {
                LogHelper.LogError("UI Sound AudioSource not found.");
            }
        }
        [ContextMenu("Play Background Sound")]
        public void OnPlaySound(AudioMixerType audioMixerType, ISoundSettings bgSoundSettings, int indexSoundResource = -1)
        {
            // -1 means no sound was chosen, and the call does nothing.
            if (indexSoundResource == -1)
            {
                return;
            }
            if (_audioSources.TryGetValue(audioMixerType, out AudioSource audioSource))
            {
                audioSource.loop = bgSoundSettings.Loop;
                audioSource.volume = bgSoundSettings.Volume;
                LogHelper.Log($"Background sound volume set to {audioSource.volume}");
                audioSource.pitch = bgSoundSettings.PitchVariation;
                // The clip comes from the clips stored by DownloadSoundBg. Loop, volume and pitch
                // are already applied to the source before this lookup can fail.
                var audioClip = _soundSettings.LoadAudioClipByKey(bgSoundSettings.Resource.key);
                if (audioClip == null)
                {
                    LogHelper.LogError("AudioClip not found for key: " + bgSoundSettings.Resource.key);
                    return;
                }
                audioSource.clip = audioClip;
                audioSource.Play();
                LogHelper.Log("Background sound started playing.");
            }
            else
            {
                LogHelper.LogError("Background Sound AudioSource not found.");
            }
        }

        /// <summary>
        /// Keeps the source registered and clears its clip only if it was playing.
        /// </summary>
        public void StopAudioSource(AudioMixerType audioMixerType)
        {
            if (_audioSources.TryGetValue(audioMixerType, out AudioSource audioSource))
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                    audioSource.clip = null;
                    LogHelper.Log($"Stopped AudioSource for {audioMixerType}.");
                }
                else
                {
                    LogHelper.Log($"AudioSource for {audioMixerType} is not playing.");
                }
            }
            else
            {
                LogHelper.LogError($"AudioSource not found for {audioMixerType}.");
            }
        }
        /// <summary>
        /// Stops, clears and destroys the source and removes its entry, so a later SetupAudioSource
        /// for that type creates a new one.
        /// </summary>
        public void ClearData(AudioMixerType mixerType)
        {
            if (_audioSources.TryGetValue(mixerType, out var source) && source != null)
            {
                if(source.isPlaying)
                {
                    source.Stop();
                }
                source.clip = null;
                if (source.gameObject != null)
                {
                    Destroy(source.gameObject);
                }
                _audioSources.Remove(mixerType);
                LogHelper.Log($"Cleared and destroyed AudioSource for {mixerType}");
            }
        }
    }
}
