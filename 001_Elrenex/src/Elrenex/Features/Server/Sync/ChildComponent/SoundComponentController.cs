/*
 * Loads a set of sound clips described by sync data and plays one of them through an AudioSource
 * added to a visual transform. AwakeOverride treats the absence of a SoundsManager in the scene as
 * the server side; there, play, volume and mixer calls return early, and trigger commands write to
 * the SoundComponentNetworkSync component instead. SetSoundDataDefault stores the defaults,
 * prepares the AudioSource and starts an async loop that downloads each resource, turns it into a
 * clip and files it under "key@version". When that loop ends, a completion source is set so that
 * waiting trigger commands can play. A sound is requested by name, resolved to its resource entry,
 * then looked up in that map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Fusion;
using Newtonsoft.Json.Linq;
using Elrenex.Core.Common.Utils;
using Elrenex.Core.Download;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.Utils;
using UnityEngine;
using VContainer;
using Object = UnityEngine.Object;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Injectable(Scope.ROOT)]
    public class SoundComponentController : ChildComponentControllerBase
    {
        #region Setup sound

        [Inject] private ProcessingManagerForDownload _processingManager;
        [SerializeField] private SoundsManager _soundsManager;
        /// <summary>
        /// Completed when the download loop reaches its end; client trigger commands await it so
        /// they don't look up clips before loading ends.
        /// </summary>
        private TaskCompletionSource<bool> _isDownloadCompleteTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// Keyed by resource key and version joined with "@": key "a" with version "2" gives "a@2".
        /// TryAdd keeps the first clip when two entries share a resource.
        /// </summary>
        private Dictionary<string, MusicInfor> _dictSoundDataByName = new Dictionary<string, MusicInfor>();

        private bool _isOnDefault;
        private float _volumeDefault;
        private bool _isPlayOnStart;
        private bool _isPulic;
        /// <summary>
        /// Name of the sound to play when turned on; OnChangeSound overwrites it, so later turn-ons
        /// replay the last chosen sound.
        /// </summary>
        private string _playingIdDefault;
        private bool _isLoopAudio;
        private Transform _visual;
        private AudioSource _audioSource;
        public SoundComponentSyncData _soundComponentSyncDataDefualt;

        #endregion

        #region Default Setting

        private bool _isServer;
        private DownloadManager _downloadManager;

        protected override void AwakeOverride()
        {
            _soundsManager = FindObjectOfType<SoundsManager>(true);
            _isServer = _soundsManager == null;
        }

        public void SetSoundDataDefault(SoundComponentSyncData soundComponentSyncData, Transform visual)
        {
            _visual = visual;
            _soundComponentSyncDataDefualt = soundComponentSyncData;
            IsOn = soundComponentSyncData.isOn;

            _isOnDefault = soundComponentSyncData.isOn;
            _volumeDefault = soundComponentSyncData.volume;
            _isPlayOnStart = soundComponentSyncData.isPlay;
            _isPulic = soundComponentSyncData.isPublic;
            // Takes the name of the first resource marked as default.
            _playingIdDefault = soundComponentSyncData.resources.FirstOrDefault(item => item.isDefault).name
                .ToString();

            // The AudioSource must exist before SetMixer hands it to the sounds manager.
            SetupComponentDataDefault();
            SetMixer();

            
            // Not awaited, so setup returns before clips load; play requests that arrive earlier
            // find nothing in the map and do nothing.
            InitDownloadSoundObject();
        }

        public void SetDefaultTriggerCommand(JObject componentRawData)
        {
            SetDefaultTrigger(componentRawData, "name", "resources");
        }

        private void SetupComponentDataDefault()
        {
            // Reusing an existing source keeps a reset from adding a second AudioSource.
            if (_audioSource == null)
            {
                _audioSource = _visual.gameObject.AddComponent<AudioSource>();
            }

            _audioSource.playOnAwake = _isPlayOnStart;
            _audioSource.volume = _volumeDefault;
        }

        private async void InitDownloadSoundObject()
        {
            // Loops over a copy of the list, and each resource is downloaded and loaded in turn.
            foreach (var soundData in _soundComponentSyncDataDefualt.resources.ToArray())
            {
                // Entries with no name are skipped, since they could never be requested by name.
                if (string.IsNullOrEmpty(soundData.name.ToString())) continue;

                string key = soundData.resource.key.ToString();
                string version = soundData.resource.version.ToString();

                var path = await GlobalHelper.GetSavePath(key, version);
                var result = await _processingManager.DownloadFile(key, version, path);

                await AudioUtils.LoadAudioClip(result, (clip) =>
                    {
                        var musicInfo = new MusicInfor()
                        {
                            resourceKey = key,
                            audioClip = clip,
                            isIndividual = _isPulic,
                            isLoop = soundData.isLooping
                        };

                        // The key must match the "key@version" format built in PlaySoundByName and
                        // AddSoundResourceToMap, or lookups miss.
                        AddSoundResourceToMap(soundData.resource.key.ToString() + "@" + soundData.resource.version.ToString(),
                            musicInfo);
                    },
                    (exception) => { LogHelper.Log("Load audioClip failed: " + exception); });
            }
            // TrySetResult avoids an exception if the source was already completed by an earlier
            // setup.
            _isDownloadCompleteTask.TrySetResult(true);
        }

        private void SetMixer()
        {
            if (_isServer) return;
            _soundsManager.SetMixer(_audioSource, AudioMixerType.BGSound);
        }
        #endregion
        
 
        /// <summary>
        /// A linear search returns the first entry with that name. With no match it returns a new
        /// empty entry, whose name callers check instead of testing for null.
        /// </summary>
        private SoundObjectData GetResourceByName(string name)
        {
            foreach (SoundObjectData soundData in _soundComponentSyncDataDefualt.resources)
            {
                if (string.Equals(soundData.name.ToString(), name))
                {
                    return soundData;
                }
            }

            return new SoundObjectData();
        }

        #region Network Sync Callback

        private void AddSoundResourceToMap(string resourceId, MusicInfor musicInfo)
        {
            _dictSoundDataByName.TryAdd(resourceId, musicInfo);
            if (string.IsNullOrEmpty(_playingIdDefault)) return;
            
            // Only the default sound autoplays, and only when the clip just added is its own
            // resource.
            var sound = GetResourceByName(_playingIdDefault);
            // The default sound starts as soon as its own clip is loaded, if the component is on
            // by default and still on.
            if (string.Equals(sound.name.ToString(), _playingIdDefault) && _isOnDefault && IsOn
                && string.Equals(sound.resource.key.ToString() + "@" + sound.resource.version.ToString(), resourceId))
            {
                OnChangePlayingId();
            }
        }
        
        public void OnIsOnChanged(bool isOn)
        {
            // Turning on plays the current default sound; turning off stops the source.
            if (isOn)
            {
                OnChangePlayingId();
            }
            else
            {
                _audioSource.Stop();
            }
        }

        public void OnChangePlayingId()
        {
            if (_isServer) return;

            if (string.IsNullOrEmpty(_playingIdDefault))
            {
                LogHelper.LogError("[Sound Component Controller] _playingIdDefault is null or empty !!!");
                return;
            }

            PlaySoundByName(_playingIdDefault);
        }
        
        public void OnChangeSound(string soundName, bool isPlay = true)
        {
            if (string.IsNullOrEmpty(soundName)) return;
            
            // Storing the name first makes it the new default for later OnChangePlayingId calls,
            // even when its clip isn't loaded yet and nothing plays now.
            _playingIdDefault = soundName;
            PlaySoundByName(soundName, isPlay);
        }

        private void PlaySoundByName(string soundName, bool isPlay = true)
        {
            if (_isServer)
            {
                return;
            }

            var sound = GetResourceByName(soundName);
            // An unknown name ends the call with no change to the source.
            if (string.IsNullOrEmpty(sound.name.ToString())) return;
            var resourceId = sound.resource.key.ToString() + "@" + sound.resource.version.ToString();
            // If the clip isn't in the map yet, nothing happens here. The clip only plays on
            // arrival if it is the default sound (see AddSoundResourceToMap).
            if (_dictSoundDataByName.TryGetValue(resourceId, out var musicInfo))
            {
                var audio = musicInfo.audioClip;
                _audioSource.clip = audio;

                // The loop setting comes from each resource entry, so it can differ from one sound
                // to the next.
                _isLoopAudio = musicInfo.isLoop;
                _audioSource.loop = _isLoopAudio;

                if (isPlay)
                {
                    _audioSource.Play();
                    LogHelper.LogWarning("Ok Playing sound " + audio.name);
                }
                else
                {
                    _audioSource.Stop();
                    LogHelper.LogWarning("XXX Stop Playing sound " + audio.name);
                }

                return;
            }
        }

        public void OnChangeVolume(float volume)
        {
            if (_isServer) return;
            _audioSource.volume = volume;
        }
        #endregion

        private void PlaySoundByPrivateObject()
        {
            LogHelper.LogError("Sound will play when object selected!");
        }

        #region Component Events

        protected override void OnStartComponent()
        {
            LogHelper.LogWarning("OnStartComponent " + GetType().Name, gameObject);
            OnIsOnChanged(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning("OnStopComponent " + GetType().Name, gameObject);
            OnIsOnChanged(IsOn);
        }

        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning("OnResetComponentToDefault " + GetType().Name, gameObject);
            // A reset only reapplies playOnAwake and volume from the defaults; the clip and the
            // play state are left as they are.
            SetupComponentDataDefault();
        }

        protected override async void OnTriggerPlayByDefaultCommand(string soundName)
        {
            base.OnTriggerPlayByDefaultCommand(soundName);
            
            if (!_isServer)
            {
                // Clients wait for the download loop so the named clip is in the map before they
                // look it up.
                await _isDownloadCompleteTask.Task;
                LogHelper.LogWarning("[SoundComponentController] OnTriggerPlayByDefaultCommand with resourceName = " + soundName, gameObject);
                PlaySoundByName(soundName);
            }
            else
            {
                // The server side plays no audio; it sets on and the sound name on the
                // SoundComponentNetworkSync component of the same object.
                gameObject.TryGetComponent(out SoundComponentNetworkSync childComponentNetworkSync);
                childComponentNetworkSync.IsOn = true;
                childComponentNetworkSync.SyncSoundName = soundName;
            }
        }

        protected override void OnTriggerStopByDefaultCommand(string resourceName)
        {
            base.OnTriggerStopByDefaultCommand(resourceName);

            if (!_isServer)
            {
                // Clients stop their local source directly.
                OnIsOnChanged(false);
            }
            else
            {
                gameObject.TryGetComponent(out SoundComponentNetworkSync childComponentNetworkSync);
                childComponentNetworkSync.IsOn = false;
            }
        }
        #endregion
    }
}
