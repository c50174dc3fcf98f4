using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    public class WorldMusicPlayer : MonoBehaviour
    {
        public WorldPlayListDownloader WorldPlayListDownloader;
        
        private AudioSource _audioSource;
        private List<WorldPlayListData> _worldPlayList;

        // Streaming-specific fields
        private UnityWebRequest _streamingWebRequest;
        private AudioClip _streamingAudioClip;

        private string _currentSongId;

        // Caches duration known at stream time (before clip metadata is fully loaded)
        private float _currentDuration;
        
        private bool _isStreaming = false;
        private bool _isPaused = false;
        private bool _isLoading = false;
        private bool _hasStartedPlaying = false;

        [SerializeField]
        private NetworkAudioManager _netAudioManager;

        public event Action<SongData> OnSongPlayed;
        public event Action OnSongStopped;
        
        /// <summary>
        /// Fired when a song fails to load (streaming error or clip load error).
        /// </summary>
        public static event Action<string> OnSongPlaybackFailed;

        private RepeatMode _repeatMode = RepeatMode.RepeatAll;
        public RepeatMode RepeatMode
        {
            get => _repeatMode;
            set
            {
                _repeatMode = value;
                if (_audioSource != null)
                {
                    // Applies the looping at once to a song already playing, not only to the next
                    // Play call.
                    _audioSource.loop = (_repeatMode == RepeatMode.RepeatOne);
                }
            }
        }

        private bool _isShuffle = false;
        public bool IsShuffle
        {
            get => _isShuffle;
            set => _isShuffle = value;
        }

        public string CurrentSongId => _currentSongId;
        public SongData CurrentSong => FindSongData(_currentSongId);
        public List<WorldPlayListData> WorldPlayList => _worldPlayList;
        public bool IsLoading => _isLoading;

        private void Awake()
        {
            // Each player owns a new AudioSource added to its own GameObject.
            _audioSource = gameObject.AddComponent<AudioSource>();
            
            _netAudioManager = FindObjectOfType<NetworkAudioManager>();
            
        }

        [ContextMenu("TestPlaySong0")]
        public void PlaySong0()
        {
            PlaySong(_worldPlayList[0].songs[0].id);
        }

        /// <summary>
        /// Binds the whole world playlist that was fetched. 
        /// This must be called if you want next/prev song, shuffle, etc. to work.
        /// </summary>
        public void SetPlayListData(List<WorldPlayListData> worldPlayList)
        {
            _worldPlayList = worldPlayList;
        }

        /// <summary>
        /// Sets the initial song ID and its duration (known before the clip is ready)
        /// so UI can show total time before playback actually begins.
        /// </summary>
        public void SetDefaultSong(string songId)
        {
            _currentSongId = songId;
            // Find metadata so we can expose the duration right away
            SongData song = FindSongData(songId);
            if (song != null)
            {
                _currentDuration = song.Duration;
            }
        }

        /// <summary>
        /// Stops the current playback, aborting streaming if needed, and returns immediately.
        /// </summary>
        public void StopCurrentPlayback()
        {
            // All flags reset, so Update stops checking for the end of a song until the next one
            // starts.
            _isStreaming = false;
            _isPaused = false;
            _isLoading = false;
            _hasStartedPlaying = false;

            if (_streamingWebRequest != null)
            {
                // The request is aborted before it is disposed, so a stream loop still in progress
                // sees its song changed or its request replaced.
                _streamingWebRequest.Abort();
                _streamingWebRequest.Dispose();
                _streamingWebRequest = null;
            }

            if (_audioSource != null)
            {
                _audioSource.Stop();
                _audioSource.clip = null;
            }
            
            _streamingAudioClip = null;
            OnSongStopped?.Invoke();
        }


        /// <summary>
        /// Plays a song. A clip already cached by the downloader plays immediately;
        /// otherwise the song is streamed if supported, or played once fully downloaded.
        /// </summary>
        public async void PlaySong(string songId)
        {
            // If already loading or playing this song, ignore.
            if (_currentSongId == songId && !_isPaused)
            {
                if (_isLoading)
                {
                    Debug.Log($"[WorldMusicPlayer] PlaySong({songId}) ignored: already loading this song.");
                    return;
                }
                if (_audioSource != null && _audioSource.clip != null && _audioSource.isPlaying)
                {
                    Debug.Log($"[WorldMusicPlayer] PlaySong({songId}) ignored: already playing this song.");
                    return;
                }
            }

            _isPaused = false;
            // StopCurrentPlayback clears _isLoading, so it must run before the loading flag is set
            // again below.
            StopCurrentPlayback();
            _isLoading = true;
            _currentSongId = songId;

            // 1. Find the song metadata.
            SongData song = FindSongData(songId);
            if (song == null)
            {
                Debug.LogError($"[WorldMusicPlayer] Song not found: {songId}");
                _isLoading = false;
                return; 
            }

            // Listeners hear of the song before any audio is ready; for example, they can show its
            // title while it loads.
            OnSongPlayed?.Invoke(song);

            // 2. Check if the clip is already available — play immediately.
            AudioClip cachedClip = await WorldPlayListDownloader.GetAudioClip(songId);
            if (cachedClip != null)
            {
                if (_currentSongId == songId)
                {
                    _audioSource.clip = cachedClip;
                    _hasStartedPlaying = false;
                    _audioSource.loop = (_repeatMode == RepeatMode.RepeatOne);
                    _audioSource.Play();
                    _isLoading = false;

                    // Raised only when this call actually starts the clip; a superseded call
                    // returns without notifying.
                    WorldPlayListDownloader?.NotifySongClipReady(songId);
                }
                return;
            }

            // 3. Not cached yet. Stream if the format allows it, otherwise wait for the full download.
            if (SupportsStreaming(song))
            {
                WorldPlayListDownloader.SelectSong(songId);

                // Obtain the download URL for streaming.
                string downloadUrl = null;
                try
                {
                    downloadUrl = await WorldPlayListDownloader.GetSongDownloadUrl(songId);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[WorldMusicPlayer] Exception retrieving download URL for {songId}: {e.Message}");
                }

                // An exception and an empty URL are treated alike: the failure events let
                // listeners skip to another song.
                if (string.IsNullOrEmpty(downloadUrl))
                {
                    Debug.LogError($"[WorldMusicPlayer] Failed to retrieve download URL for song {songId}.");
                    _isLoading = false;
                    
                    // Notify listeners so they can skip to the next song
                    WorldPlayListDownloader?.NotifySongFailed(songId);
                    OnSongPlaybackFailed?.Invoke(songId);
                    return;
                }

                // The song changed while the URL was being fetched; this call only releases its
                // loading flag.
                if (_currentSongId == songId)
                {
                    StartStreaming(downloadUrl, song);
                }
                else
                {
                    _isLoading = false;
                }
            }
            else
            {
                // Format doesn't support streaming — wait for the downloader task to finish,
                // then read the clip from cache.
                WorldPlayListDownloader.SelectSong(songId);
                
                Debug.Log($"[WorldMusicPlayer] Song {songId} does not support streaming. Waiting for download...");
                
                // An exception from the download task is swallowed inside WaitForFullDownload; the
                // result is judged only by whether the cache yields a clip.
                AudioClip loadedClip = await WaitForFullDownload(songId);
                if (loadedClip != null && _currentSongId == songId)
                {
                    _audioSource.clip = loadedClip;
                    _hasStartedPlaying = false;
                    _audioSource.loop = (_repeatMode == RepeatMode.RepeatOne);
                    _audioSource.Play();
                    _isLoading = false;
                    WorldPlayListDownloader?.NotifySongClipReady(songId);
                }
                else
                {
                    _isLoading = false;
                    // Notify failure so listeners can skip automatically
                    WorldPlayListDownloader?.NotifySongFailed(songId);
                    OnSongPlaybackFailed?.Invoke(songId);
                }
            }
        }


        private bool SupportsStreaming(SongData song)
        {
            // Only the lowercased format string feeds this result; the caller streams when it is
            // true and waits for the full download when it is false.
            return song.Format.ToLower() == "ogg" || true; // Temporarily bypass check for new format
        }

        /// <summary>
        /// A download task may be null when nothing is in flight; the cache is then read directly.
        /// </summary>
        private async Task<AudioClip> WaitForFullDownload(string songId)
        {
            // Retrieve the existing download task from downloader
            Task<string> downloadTask = WorldPlayListDownloader.GetDownloadTask(songId);
            if (downloadTask != null)
            {
                try
                {
                    await downloadTask; // Wait for download/caching to complete
                }
                catch { }
            }

            return await WorldPlayListDownloader.GetAudioClip(songId);
        }

        /// <summary>
        /// True when the request ended with a connection, protocol or data processing error.
        /// </summary>
        private static bool IsRequestFailed(UnityWebRequest request)
        {
            return request.result == UnityWebRequest.Result.ConnectionError ||
                   request.result == UnityWebRequest.Result.DataProcessingError ||
                   request.result == UnityWebRequest.Result.ProtocolError;
        }
        
        /// <summary>
        /// Fire-and-forget stream: it shows a clip as soon as the handler exposes one, keeps
        /// downloading, and caches the bytes once the request succeeds. Each await point re-checks
        /// _currentSongId, because a later PlaySong can replace the song at any frame.
        /// </summary>
        private async void StartStreaming(string url, SongData song)
        {
            _isStreaming = true;
            _currentDuration = song.Duration;
            // A zero or negative duration would make the seek estimate and the end-of-song check
            // meaningless, so 180 seconds stands in when the metadata has no length.
            if (_currentDuration <= 0) _currentDuration = 180f; // Fallback
            
            _streamingWebRequest = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS);
            DownloadHandlerAudioClip audioHandler = (DownloadHandlerAudioClip)_streamingWebRequest.downloadHandler;
            // With streamAudio set, the handler can give out a playable clip before the whole file
            // has arrived.
            audioHandler.streamAudio = true;
            
            var operation = _streamingWebRequest.SendWebRequest();
            UnityWebRequest request = _streamingWebRequest;
            
            // Wait until the streamed clip becomes available
            while (!operation.isDone)
            {
                // Check if song changed
                if (_currentSongId != song.id)
                {
                    return;
                }
                
                if (IsRequestFailed(_streamingWebRequest))
                {
                    break;
                }
                
                bool hasClip = false;
                // Reading audioClip before enough data has arrived can throw
                // InvalidOperationException; that counts as "not ready yet" and the loop tries
                // again on the next yield.
                try { hasClip = audioHandler.audioClip != null; } 
                catch (InvalidOperationException) { hasClip = false; }
                
                if (hasClip)
                {
                    break;
                }
                // Task.Yield lets one frame pass between polls, so the main thread keeps running
                // while the request is in flight.
                await Task.Yield();
            }
            
            if (_currentSongId != song.id || _streamingWebRequest != request)
            {
                return;
            }

            // Re-check final state
            if (IsRequestFailed(_streamingWebRequest))
            {
                Debug.LogError($"[WorldMusicPlayer] Streaming error: {_streamingWebRequest.error}");
                _isLoading = false;
                
                // Notify streaming failure so listeners can auto-advance
                WorldPlayListDownloader?.NotifySongFailed(song.id);
                OnSongPlaybackFailed?.Invoke(song.id);
                return;
            }
            
            if (_currentSongId != song.id)
            {
                return; // A new song was selected!
            }
            
            // A finished request can still give no clip, or throw when the clip is read; both
            // cases lead to the full-download fallback below.
            AudioClip finalClip = null;
            try { finalClip = audioHandler.audioClip; }
            catch (Exception e) { Debug.LogError($"[WorldMusicPlayer] Failed to obtain streamed clip for {song.id}: {e.Message}"); }

            if (finalClip == null)
            {
                Debug.LogError($"[WorldMusicPlayer] Streamed clip is null/unsupported for {song.id}. Falling back to full download.");
                // Loading is cleared before the fallback await, so Update and
                // ResumeCurrentPlayback treat the player as idle during the wait.
                _isLoading = false;

                // Fallback: wait for full download and play cached clip instead
                AudioClip fallbackClip = await WaitForFullDownload(song.id);
                // The song may have changed during the wait; a clip that arrives late is then
                // dropped and the failure path runs.
                if (fallbackClip != null && _currentSongId == song.id)
                {
                    _audioSource.clip = fallbackClip;
                    _hasStartedPlaying = false;
                    _audioSource.loop = (_repeatMode == RepeatMode.RepeatOne);
                    _audioSource.Play();
                    WorldPlayListDownloader?.NotifySongClipReady(song.id);
                }
                else
                {
                    // Fallback also failed — notify listeners to skip
                    WorldPlayListDownloader?.NotifySongFailed(song.id);
                    OnSongPlaybackFailed?.Invoke(song.id);
                }
                return;
            }

            // The reference is kept so the same clip instance can be handed to the song data once
            // the download completes.
            _streamingAudioClip = finalClip;
            _audioSource.clip = _streamingAudioClip;
            _hasStartedPlaying = false;
            _audioSource.loop = (_repeatMode == RepeatMode.RepeatOne);
            _audioSource.Play();
            _isLoading = false;
            
            // Tell the downloader the clip is ready.
            WorldPlayListDownloader?.NotifySongClipReady(song.id);
            
            // Await download completion in background
            while (!operation.isDone)
            {
                // Check if song changed
                if (_currentSongId != song.id)
                {
                    break; // Exit loop immediately if new song selected
                }
                
                await Task.Yield();
            }
            
            // Save to cache ONLY if it wasn't interrupted by new song selection
            if (operation.isDone &&
                _streamingWebRequest != null &&
                _streamingWebRequest.result == UnityWebRequest.Result.Success &&
                _currentSongId == song.id)
            {
                WorldPlayListDownloader.SaveSongToCache(song.id, _streamingWebRequest.downloadHandler.data);
                // The cached clip is the streamed instance, so later calls to PlaySong for this
                // song reuse it.
                song.LoadAudioClip(_streamingAudioClip);
            }
        }

        
        /// <summary>
        /// Seek to any time in the song.
        /// For streams: waits until the target time has been downloaded.
        /// </summary>
        public async void SeekTo(float targetTime)
        {
            if (_audioSource.clip == null) return;
            
            if (_isStreaming && _streamingWebRequest != null)
            {
                // Estimate how far the download has progressed in seconds
                float downloadedSecs = _streamingWebRequest.downloadProgress * _currentDuration;
                
                if (targetTime <= downloadedSecs)
                {
                    _audioSource.time = targetTime;
                }
                else
                {
                    // Wait for download to reach targetTime
                    Debug.Log($"[WorldMusicPlayer] Seek target {targetTime}s not loaded yet (downloaded {downloadedSecs}s). Waiting...");
                    
                    // Ends when the target is reached, the download finishes, or streaming stops;
                    // the seek below is then applied anyway.
                    while (_isStreaming && _streamingWebRequest != null && !_streamingWebRequest.isDone)
                    {
                        downloadedSecs = _streamingWebRequest.downloadProgress * _currentDuration;
                        if (targetTime <= downloadedSecs)
                        {
                            break;
                        }
                        await Task.Yield();
                    }
                    
                    if (_audioSource.clip != null && _currentSongId != null)
                    {
                        _audioSource.time = targetTime;
                        // Restarting sets _hasStartedPlaying to false, so Update does not take the
                        // stopped moment before the restart for the end of the song.
                        if (!_audioSource.isPlaying)
                        {
                            _hasStartedPlaying = false;
                            _audioSource.loop = (_repeatMode == RepeatMode.RepeatOne);
                            _audioSource.Play();
                        }
                    }
                }
            }
            else
            {
                // Local Full File
                _audioSource.time = Mathf.Clamp(targetTime, 0, _audioSource.clip.length - 0.1f);
            }
        }

        /// <summary>
        /// Pauses the current playback without stopping it completely.
        /// </summary>
        public void PauseCurrentPlayback()
        {
            // Only a playing source is marked paused; pausing while loading or stopped leaves
            // _isPaused unchanged.
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Pause();
                _isPaused = true;
            }
        }

        /// <summary>
        /// Resumes paused playback of the current song if it was playing.
        /// </summary>
        public void ResumeCurrentPlayback()
        {
            _isPaused = false;

            // If a song is still loading (streaming or downloading), do not start playback yet.
            // The stream callback or download completion will handle starting after this resume.
            if (_isLoading)
            {
                return;
            }

            // If the clip is already loaded/playing, just resume
            if (_audioSource != null && !_audioSource.isPlaying)
            {
                if (_audioSource.clip != null)
                {
                    _hasStartedPlaying = false;
                    _audioSource.Play();
                }
                else if (!string.IsNullOrEmpty(_currentSongId))
                {
                    PlaySong(_currentSongId);
                }
            }
        }

        /// <summary>
        /// Returns all songs across every playlist as a flat list, in playlist order.
        /// </summary>
        public List<SongData> GetAllSongs()
        {
            var result = new List<SongData>();
            if (_worldPlayList != null)
            {
                foreach (var playlist in _worldPlayList)
                {
                    if (playlist.songs != null)
                    {
                        result.AddRange(playlist.songs);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A song list of zero items never reaches here, because both callers return first. With
        /// one song, or with the current song not in the list, any index may be chosen. Otherwise
        /// there are at most 11 draws, and after that the current index can still be returned.
        /// </summary>
        private int GetRandomNextIndexAvoidingCurrent(List<SongData> songs, int currentIndex)
        {
            if (songs.Count <= 1 || currentIndex < 0)
            {
                return Random.Range(0, songs.Count);
            }

            int nextIndex;
            int attempts = 0;
            do
            {
                nextIndex = Random.Range(0, songs.Count);
                attempts++;
            } while (attempts <= 10 && nextIndex == currentIndex);

            return nextIndex;
        }

        /// <summary>
        /// Plays the next song globally across the entire playlist.
        /// </summary>
        public void PlayNextSong()
        {
            var allSongs = GetAllSongs();
            if (allSongs.Count == 0) return;

            int currentIndex = allSongs.FindIndex(s => s.id == _currentSongId);

            // RepeatOne restarts the same song on next or previous, but only when the current song
            // is in the list.
            if (_repeatMode == RepeatMode.RepeatOne && currentIndex >= 0)
            {
                PlaySong(allSongs[currentIndex].id);
                return;
            }

            // In shuffle mode the end of the list never stops playback, whatever the repeat mode.
            if (_isShuffle)
            {
                int randomIndex = GetRandomNextIndexAvoidingCurrent(allSongs, currentIndex);
                PlaySong(allSongs[randomIndex].id);
                return;
            }

            // When the current song is not in the list, playback starts at the first song.
            int nextIndex = (currentIndex >= 0) ? currentIndex + 1 : 0;

            if (nextIndex >= allSongs.Count)
            {
                if (_repeatMode == RepeatMode.RepeatAll)
                {
                    nextIndex = 0; // wrap around
                }
                else
                {
                    Debug.Log("[WorldMusicPlayer] Reached end of playlist. No RepeatAll. Stopping.");
                    StopCurrentPlayback();
                    return;
                }
            }

            PlaySong(allSongs[nextIndex].id);
        }

        /// <summary>
        /// Plays the previous song globally across the entire playlist.
        /// </summary>
        public void PlayPrevSong()
        {
            var allSongs = GetAllSongs();
            if (allSongs.Count == 0) return;

            int currentIndex = allSongs.FindIndex(s => s.id == _currentSongId);

            if (_repeatMode == RepeatMode.RepeatOne && currentIndex >= 0)
            {
                PlaySong(allSongs[currentIndex].id);
                return;
            }

            if (_isShuffle)
            {
                int randomIndex = GetRandomNextIndexAvoidingCurrent(allSongs, currentIndex);
                PlaySong(allSongs[randomIndex].id);
                return;
            }

            // An unknown current song starts at index 0 here too, not at the last song.
            int prevIndex = (currentIndex >= 0) ? currentIndex - 1 : 0;

            if (prevIndex < 0)
            {
                if (_repeatMode == RepeatMode.RepeatAll)
                {
                    prevIndex = allSongs.Count - 1; // wrap to last
                }
                else
                {
                    Debug.Log("[WorldMusicPlayer] At start of playlist. No RepeatAll. Stopping.");
                    StopCurrentPlayback();
                    return;
                }
            }

            PlaySong(allSongs[prevIndex].id);
        }

        /// <summary>
        /// Retrieves the current playback elapsed time and total duration.
        /// Falls back to a total of 180 seconds when the duration is unknown.
        /// </summary>
        public (float elapsedTime, float totalDuration) GetPlaybackProgress()
        {
            float elapsed = 0f;
            float total = _currentDuration;

            if (_audioSource != null)
            {
                elapsed = _audioSource.time;

                // While streaming, the clip length can be incomplete, so the duration from the
                // metadata is used instead.
                if (_audioSource.clip != null && !_isStreaming)
                {
                    total = _audioSource.clip.length;
                }
            }

            if (total <= 0) total = 180f; // sane fallback so UI doesn't show 0:00

            return (elapsed, total);
        }

        /// <summary>
        /// Retrieves elapsed time and total time formatted as strings (e.g., "0:35", "3:20").
        /// </summary>
        public (string elapsedText, string durationText) GetSongElapsedTimeAndLength()
        {
            var (elapsed, total) = GetPlaybackProgress();

            // For example, 200.7 seconds becomes minutes 3 and seconds 20, shown as "3:20".
            int elapsedMinutes = Mathf.FloorToInt(elapsed / 60);
            int elapsedSeconds = Mathf.FloorToInt(elapsed % 60);

            int totalMinutes = Mathf.FloorToInt(total / 60);
            int totalSecondsRemain = Mathf.FloorToInt(total % 60);

            string elapsedStr = $"{elapsedMinutes}:{elapsedSeconds:00}";
            string durationStr = $"{totalMinutes}:{totalSecondsRemain:00}";

            return (elapsedStr, durationStr);
        }

        /// <summary>
        /// Gets the song's play percent (0.0 to 1.0).
        /// </summary>
        public float GetSongPlayedPercent()
        {
            var (elapsed, total) = GetPlaybackProgress();
            if (total <= 0) return 0f;
            return Mathf.Clamp01(elapsed / total);
        }

        // ---------------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------------

        private void Update()
        {
            // Late binding for network audio (in case it spawns after our scene)
            if (_netAudioManager == null)
            {
                // FindObjectOfType runs on every frame until a manager is found; once one exists,
                // this player never advances songs itself.
                _netAudioManager = FindObjectOfType<NetworkAudioManager>();
            }

            // When in a network room, NetworkAudioManager owns playback control and auto-advance,
            // so WorldMusicPlayer must not advance the playlist on its own.
            if (_netAudioManager != null)
            {
                return;
            }

            if (_audioSource == null || string.IsNullOrEmpty(_currentSongId) || _isPaused || _isLoading)
            {
                return;
            }

            // Wait until clip has actually started playing
            if (!_hasStartedPlaying)
            {
                if (_audioSource.isPlaying)
                {
                    _hasStartedPlaying = true;
                }
                return;
            }

            bool songHasEnded = false;

            if (_isStreaming)
            {
                // For example, with a 180-second duration the song counts as ended once playback
                // stops at 179.5 seconds or later. A stall earlier in the stream does not advance.
                const float bufferThreshold = 0.5f;

                // Song ended at the end of the stream
                if (_audioSource.time >= _currentDuration - bufferThreshold && !_audioSource.isPlaying)
                {
                    songHasEnded = true;
                }
            }
            else
            {
                // A clip that loops for RepeatOne keeps isPlaying true, so this branch does not
                // trigger while looping.
                if (_audioSource.clip != null && !_audioSource.isPlaying)
                {
                    // Non-streaming playback actually ended
                    songHasEnded = true;
                }
            }

            if (songHasEnded)
            {
                // PlayNextSong() already applies IsShuffle and RepeatMode logic.
                PlayNextSong();
            }
        }

        private SongData FindSongData(string songId)
        {
            if (_worldPlayList == null) return null;
            // When playlists share a song id, the first match in playlist order wins.
            foreach (var playlist in _worldPlayList)
            {
                var song = playlist.songs?.Find(s => s.id == songId);
                if (song != null) return song;
            }
            return null;
        }
        

        private string GetPlaylistIdForSong(string songId)
        {
            if (_worldPlayList == null) return null;
            foreach (var playlist in _worldPlayList)
            {
                if (playlist.songs?.Find(s => s.id == songId) != null)
                    return playlist.playlist_id;
            }
            return null;
        }
    }

    [Serializable]
    public class WorldPlayListData
    {
        public string playlist_id;
        public string name;
        public List<SongData> songs;
    }

    [Serializable]
    public class SongData
    {
        public string id;
        public string name;
        public string resource_key;

        public SongMetadata metadata;
        public TimelineMetadata timeline_metadata;
        public ArtifactsData artifacts;

        // Not from JSON. Holds the loaded clip instance (runtime only).
        [Newtonsoft.Json.JsonIgnore]
        public AudioClip clip;

        public void LoadAudioClip(AudioClip loadedClip)
        {
            clip = loadedClip;
        }

        // Helper property to extract duration safely from optimized or original
        [Newtonsoft.Json.JsonIgnore]
        public float Duration
        {
            // The optimized artifact wins over the original one; with neither present the duration
            // is 0, and callers replace that with 180 seconds.
            get
            {
                if (artifacts?.optimized?.technical_specs != null)
                    return artifacts.optimized.technical_specs.duration;
                if (artifacts?.original?.technical_specs != null)
                    return artifacts.original.technical_specs.duration;
                return 0f;
            }
        }

        // Helper property to extract format safely from optimized or original
        [Newtonsoft.Json.JsonIgnore]
        public string Format
        {
            get
            {
                if (artifacts?.optimized?.technical_specs != null)
                    return artifacts.optimized.technical_specs.format;
                if (artifacts?.original?.technical_specs != null)
                    return artifacts.original.technical_specs.format;
                // Empty when no specs exist; callers lowercase this value, so it must never be
                // null here.
                return string.Empty;
            }
        }
    }

    [Serializable]
    public class SongMetadata
    {
        public AIMetadata vr_mapping;
        public CustomMetadata custom;
        public string id;
        public string name;
        public string owner_id;
        public TechnicalSpecs technical_specs;
    }

    [Serializable]
    public class AIMetadata
    {
        public string resource_key;
        public string status;
        public ErrorDetails error_details;
    }

    [Serializable]
    public class ErrorDetails
    {
        public string code;
        public string message;
    }

    [Serializable]
    public class CustomMetadata
    {
        public List<string> artStyle;
        public List<string> platforms;
    }

    [Serializable]
    public class TechnicalSpecs
    {
        public int bitrate;
        public int channels;
        public float duration;
        public string format;
        public int sample_rate;
        public long size;
    }

    [Serializable]
    public class ArtifactsData
    {
        public ArtifactDetail optimized;
        public ArtifactDetail original;
    }

    [Serializable]
    public class ArtifactDetail
    {
        public string resource_key; // the actual file's resource key to download
        public TechnicalSpecs technical_specs;
    }

    [Serializable]
    public class TimelineMetadata
    {
        public string status;
        public string resource_key;        // other resource key for timeline

        [Newtonsoft.Json.JsonIgnore]
        public string downloadedPath;      // saved JSON path

        public void SetTimeLinePath(string timeLinePath)
        {
            downloadedPath = timeLinePath;
        }
    }
}
