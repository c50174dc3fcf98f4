/*
 * Keeps one shared music playback state for everyone in a networked room and drives each peer's
 * local music player from it. Only the state authority (the host) writes the networked properties.
 * Any peer asks for play, pause, seek, next, previous, repeat or shuffle through RPCs that run on
 * the host. Property changes trigger render callbacks, mainly SyncPlaybackToNetworkState, which
 * switches, seeks, resumes or pauses the local player and raises static events for the UI. Song
 * order, index lookups and genres come from local caches built from the world playlists, while
 * durations are looked up in those playlists each time they are needed.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Fusion;
using Elrenex._App.Core._Shared;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync
{
    [Injectable(Scope.ROOT)]
    public class NetworkAudioManager : NetworkBehaviour
    {
        /// <summary>
        /// Empty string means nothing is loaded; the host clears it in Stop and Spawned. Capacity
        /// is 32 characters from NetworkString&lt;_32&gt;, so song ids must fit in that.
        /// </summary>
        [Networked, OnChangedRender(nameof(SyncPlaybackToNetworkState))]
        public NetworkString<_32> CurrentSongId { get; private set; }
        /// <summary>
        /// Any change here, as with CurrentSongId and PlaybackVersion, re-runs
        /// SyncPlaybackToNetworkState on each peer.
        /// </summary>
        [Networked, OnChangedRender(nameof(SyncPlaybackToNetworkState))] public NetworkBool IsPlaying { get; private set; }
        /// <summary>
        /// Counts down the seconds left in the current song on the host's tick clock, and elapsed
        /// time is derived as duration minus remaining. It is None while paused or stopped. Its
        /// expiry in FixedUpdateNetwork is what ends a song.
        /// </summary>
        [Networked] private TickTimer PlaybackTimer { get; set; }
        [Networked, OnChangedRender(nameof(OnLoopChanged))]  private NetworkBool LoopPlaylist { get; set; }
        /// <summary>
        /// Seconds left at the moment of pausing; while playing, the host refreshes it every tick.
        /// Zero means no saved position, which RPC_Resume treats as starting over from the full
        /// duration.
        /// </summary>
        [Networked]  private float RemainingTimeOnPause { get; set; }

        // Thêm các trạng thái bảo toàn
        [Networked, OnChangedRender(nameof(OnRepeatModeValChanged))] private int RepeatModeVal { get; set; }
        [Networked, OnChangedRender(nameof(OnIsShuffleChanged))] private NetworkBool IsShuffle { get; set; }
        /// <summary>
        /// Last seek target as a fraction of the song; peers convert it to seconds with the locally
        /// known duration in OnNetSeekChanged.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnNetSeekChanged))] public float NetSeekPercent { get; private set; }
        /// <summary>
        /// Incremented on every playback start, including each RepeatOne loop, so replaying the
        /// same song still changes networked state and re-runs the sync callback.
        /// </summary>
        [Networked, OnChangedRender(nameof(SyncPlaybackToNetworkState))] public int PlaybackVersion { get; private set; }

        [Inject] private ProcessingManagerForDownload _processingManagerForDownload;
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        [Inject] private ElrenexApi _elrenexApi;
        
        /// <summary>
        /// Static events shared by every instance; subscribers must unsubscribe themselves, since
        /// nothing here clears them. OnSongPlayRequested can fire both from local requests and from
        /// the network-driven path, so listeners may see it more than once for one song.
        /// </summary>
        public static Action<string> OnSongPlayRequested;
        public static Action<TracksData> OnSongPlayed;
        public static Action OnSongPaused;
        public static Action OnSongStopped;
        public static Action<string> OnSongResumed;
        public static Action<float> OnSongSeeked;
        public static Action<string> OnGenreChanged; 
        public static Action OnPermissionProvider;
        public static Action<int> OnRepeatModeChanged;
        public static Action<bool> OnShuffleChanged;
        /// <summary>
        /// Set by SyncPlaybackToNetworkState to the song whose track was found; GetGenreNameCurrent
        /// only reports a genre while this matches CurrentSongId.
        /// </summary>
        public string _tracksIdPlaying;

        // Dedupe state for the OnSongPlayRequested fire driven by the network state —
        // see NotifySongPlayRequestedFromNetworkState below.
        private string _lastPrewarmSongId;
        private int _lastPrewarmPlaybackVersion;

        /// <summary>
        /// Song id to TracksData, used for genre and UI callbacks; a duplicate id keeps only its
        /// last entry here while _listSongs keeps every copy.
        /// </summary>
        private Dictionary<string, TracksData> _dicAudioClipBySongId = new();
        /// <summary>
        /// Play order for next, previous and shuffle; positions in this list are what _currentIndex
        /// and PlayByIndex refer to.
        /// </summary>
        private List<TracksData> _listSongs = new();
        private Dictionary<string, int> _dicSongIndexById = new();

        private UsersRoomManager _usersRoomManager;
        /// <summary>
        /// Source for durations in GetSongDuration, which searches these lists on every call.
        /// </summary>
        [SerializeField] private List<WorldPlayListData> _worldPlayLists;
        private PlaylistDataStorage _playlistDataStorage;
        [SerializeField] private string _currentSongId; // For Editor Debug
        /// <summary>
        /// Local, not networked: only the host's value matters when advancing. -1 means no position
        /// yet, which next-song logic treats as starting at 0.
        /// </summary>
        private int _currentIndex = -1;

        private void Awake()
        {
        }

        /// <summary>
        /// Rebuilds all three caches from scratch in playlist order, giving each song a running
        /// index across playlists. Example: playlists of 3 and 2 songs yield indexes 0 to 4. If an
        /// id appears twice, the dictionaries point at the later occurrence while the list holds
        /// both. The artist name is taken from the playlist name, and the genre is the first art
        /// style or "Default".
        /// </summary>
        public void InitWorldPlayLists(List<WorldPlayListData> worldPlayList)
        {
            _worldPlayLists = worldPlayList;
            Debug.Log($"[NetworkAudioManager] InitWorldPlayLists called. Playlist Count: {worldPlayList?.Count ?? 0}");

            // Resetting _currentIndex here keeps it from pointing into a list whose contents just
            // changed.
            _dicAudioClipBySongId.Clear();
            _listSongs.Clear();
            _dicSongIndexById.Clear();
            _currentIndex = -1;

            if (_worldPlayLists != null)
            {
                var idx = 0;
                foreach (var playlist in _worldPlayLists)
                {
                    if (playlist.songs == null) continue;
                    foreach (var song in playlist.songs)
                    {
                        var track = new TracksData
                        {
                            songId = song.id,
                            songName = song.name,
                            artistName = playlist.name,
                            fileName = song.resource_key,
                            genreName = song.metadata?.custom?.artStyle != null && song.metadata.custom.artStyle.Count > 0
                                ? song.metadata.custom.artStyle[0]
                                : "Default",
                            resource = null
                        };
                        
                        _dicAudioClipBySongId[song.id] = track;
                        _listSongs.Add(track);
                        _dicSongIndexById[song.id] = idx;
                        idx++;
                        Debug.Log($"[NetworkAudioManager] Registered song mapping: ID={song.id}, Name={song.name}, Genre={track.genreName}");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds only when the cache holds fewer songs than the given playlists contain; the
        /// count is the only test and song ids are not compared. Example: playlists of 3 and 4
        /// songs give 7, and a cache already holding 7 or more is left alone.
        /// </summary>
        public void EnsurePlaylistInitialized(List<WorldPlayListData> worldPlayList)
        {
            // A null or empty argument never clears existing caches.
            if (worldPlayList == null || worldPlayList.Count == 0)
            {
                return;
            }

            var expectedSongCount = 0;
            foreach (var playlist in worldPlayList)
            {
                if (playlist?.songs != null)
                {
                    expectedSongCount += playlist.songs.Count;
                }
            }

            if (_listSongs.Count >= expectedSongCount)
            {
                return;
            }

            InitWorldPlayLists(worldPlayList);
        }
        
        /// <summary>
        /// Undoes the subscriptions made in Spawned, since static events would otherwise keep
        /// calling into a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            WorldMusicPlayer.OnSongPlaybackFailed -= OnMusicPlayerPlaybackFailed;
            
            if (_usersRoomManager != null)
            {
                _usersRoomManager.OnChangeControlAuthority -= OnListenerChangeControlAuthority;
            }
        }
        
        /// <summary>
        /// Reacts to the local player failing a song. The comparison ignores case, unlike the
        /// ordinal comparisons elsewhere. On the host the failure becomes a real networked pause
        /// through the RPC path. On a client only the UI is told, and the shared state stays as the
        /// host has it.
        /// </summary>
        private void OnMusicPlayerPlaybackFailed(string songId)
        {
            // Check if this failed song is the one we're currently networked-playing
            if (string.Equals(CurrentSongId.ToString(), songId, StringComparison.OrdinalIgnoreCase))
            {
                Debug.LogWarning($"[NetworkAudioManager] Playback failed for song {songId}. Pausing network playback timer.");
                
                if (Object != null && Object.HasStateAuthority)
                {
                    PauseCurrentSong();
                }
                else
                {
                    // On clients, local state can handle pausing visually until network syncs.
                    // Triggering OnSongPaused ensures UI changes reflect pause state.
                    OnSongPaused?.Invoke();
                }
            }
        }

        /// <summary>
        /// Declared async void so Spawned can wait for the room manager without blocking the spawn.
        /// The playback-failure subscription comes first so failures during that wait are still
        /// heard.
        /// </summary>
        public override async void Spawned()
        {
            WorldMusicPlayer.OnSongPlaybackFailed += OnMusicPlayerPlaybackFailed;

            // Reseed the song caches when the scene's playlist storage is already present.
            var playlistDataStorage = FindObjectOfType<PlaylistDataStorage>();
            if (playlistDataStorage != null)
            {
                // Seeding the caches before the host resets state or a client syncs lets track
                // lookups in SyncPlaybackToNetworkState succeed right away.
                EnsurePlaylistInitialized(playlistDataStorage.WorldPlayList);
            }

            // The host resets shared state to stopped with RepeatAll and raises the repeat and
            // shuffle events itself. A late-joining client instead reads the values already
            // replicated and brings its player in line with them.
            if (Object.HasStateAuthority)
            {
                IsPlaying = false;
                RepeatModeVal = (int)RepeatMode.RepeatAll;
                // With RepeatAll just set, this evaluates to false, keeping LoopPlaylist
                // consistent with the repeat mode.
                LoopPlaylist = RepeatModeVal == (int)RepeatMode.RepeatOne;
                OnRepeatModeChanged?.Invoke(RepeatModeVal);
                OnShuffleChanged?.Invoke(IsShuffle);
                RemainingTimeOnPause = 0f;
                CurrentSongId = string.Empty;
            }
            else
            {
                OnRepeatModeChanged?.Invoke(RepeatModeVal);
                OnShuffleChanged?.Invoke(IsShuffle);
                SyncPlaybackToNetworkState();
            }

            _usersRoomManager = FindObjectOfType<UsersRoomManager>();
            
            try
            {
                // Waits until a UsersRoomManager exists and its network object is valid, retrying
                // the scene search each frame. The token cancels the wait if this object is
                // destroyed first, which ends in the catch below.
                await UniTask.WaitUntil(() =>
                    (_usersRoomManager != null || (_usersRoomManager = FindObjectOfType<UsersRoomManager>()) != null) && _usersRoomManager.Object != null && _usersRoomManager.Object.IsValid,
                    cancellationToken: this.GetCancellationTokenOnDestroy());
                
                // If the local player already holds control authority when the wait ends, the
                // permission event fires now, because the change event subscribed below only
                // reports later changes.
                if (_usersRoomManager.ControlAuthority == Runner.LocalPlayer)
                {
                    SetControlPermissionProvider();
                }
                
                _usersRoomManager.OnChangeControlAuthority += OnListenerChangeControlAuthority;
            }
            catch (OperationCanceledException)
            {
                // Scene changed, destroyed
            }
        }

        /// <summary>
        /// Grants the control UI only when the new control holder is the local player; losing
        /// authority raises nothing here.
        /// </summary>
        private void OnListenerChangeControlAuthority(PlayerRef playerRef)
        {
            Debug.Log($"[NetworkAudioManager] OnChangeControlAuthority: Player={playerRef}");
            if (playerRef == Runner.LocalPlayer)
            {
                SetControlPermissionProvider();
            }
        }

        /// <summary>
        /// Runs only on the host, once per network tick. An expired timer ends the current song
        /// according to the repeat mode; otherwise the remaining time is copied into
        /// RemainingTimeOnPause.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            if (!Object.HasStateAuthority) return;
        
            if (!IsPlaying)
            {
                return;
            }
        
            if (PlaybackTimer.Expired(Runner))
            {
                var repeatMode = (RepeatMode)RepeatModeVal;
                Debug.Log($"[NetworkAudioManager] PlaybackTimer expired. Repeat={repeatMode}");

                // RepeatOne restarts the timer for the full duration of the same song.
                // CurrentSongId does not change, so the version bump below is what makes peers see
                // a restart.
                if (repeatMode == RepeatMode.RepeatOne)
                {
                    var repeatDuration = GetSongDuration(CurrentSongId.ToString());
                    PlaybackTimer = TickTimer.CreateFromSeconds(Runner, repeatDuration);
                    // Bump the broadcast version so each loop counts as a new playback start.
                    PlaybackVersion++;
                }
                else if (repeatMode == RepeatMode.RepeatAll)
                {
                    // AdvanceToNext picks the following index without consulting download status,
                    // unlike RPC_Next.
                    AdvanceToNext();
                }
                else // RepeatMode.Off
                {
                    Stop();
                }
                // Returning here skips the remaining-time copy for this tick; the new timer is
                // copied on the next tick.
                return;
            }
        
            // Khi IsPlaying = true, cập nhật RemainingTimeOnPause liên tục để nếu bị pause
            // thì có thời điểm chính xác làm điểm resume.
            if (PlaybackTimer.IsRunning)
            {
                RemainingTimeOnPause = PlaybackTimer.RemainingTime(Runner).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Chooses and starts the next song when a timer expires under RepeatAll. Shuffle draws a
        /// random index that tries to avoid the current one; otherwise the index wraps at the end.
        /// Example: with 5 songs and _currentIndex 4, next is 5, which wraps to 0.
        /// </summary>
        private void AdvanceToNext()
        {
            if (!HasSongs())
            {
                Stop();
                return;
            }

            int nextIndex;
            if (IsShuffle)
            {
                nextIndex = GetRandomNextIndexAvoidingCurrent();
            }
            else
            {
                nextIndex = _currentIndex >= 0 ? _currentIndex + 1 : 0;
                if (nextIndex >= _listSongs.Count)
                {
                    nextIndex = 0;
                }
            }

            PlaySongInternal(_listSongs[nextIndex].songId, nextIndex);
        }

        private void OnLoopChanged()
        {
            Debug.Log($"[NetworkAudioManager] LoopPlaylist changed to: {LoopPlaylist}");
        }

        /// <summary>
        /// Runs on every peer when the repeat mode changes. Only the host writes LoopPlaylist, and
        /// every peer raises OnRepeatModeChanged so its UI follows.
        /// </summary>
        private void OnRepeatModeValChanged()
        {
            Debug.Log($"[NetworkAudioManager] RepeatMode changed to: {RepeatModeVal}");
            if (Object.HasStateAuthority)
            {
                LoopPlaylist = RepeatModeVal == (int)RepeatMode.RepeatOne;
            }
            OnRepeatModeChanged?.Invoke(RepeatModeVal);
        }

        private void OnIsShuffleChanged()
        {
            Debug.Log($"[NetworkAudioManager] IsShuffle changed to: {IsShuffle}");
            OnShuffleChanged?.Invoke(IsShuffle);
        }

        /// <summary>
        /// Raises OnPermissionProvider on this peer; called when the local player holds or gains
        /// control authority.
        /// </summary>
        public void SetControlPermissionProvider()
        {
            Debug.Log("[NetworkAudioManager] SetControlPermissionProvider invoked");
            OnPermissionProvider?.Invoke();
        }

        // Lazily resolves the per-scene PlaylistDataStorage, searching again whenever the
        // cached reference is gone (e.g. after a stage swap destroyed it).
        private PlaylistDataStorage GetPlaylistDataStorage()
        {
            if (_playlistDataStorage == null)
            {
                _playlistDataStorage = FindObjectOfType<PlaylistDataStorage>();
            }
            return _playlistDataStorage;
        }

        /// <summary>
        /// Returns null when no PlaylistDataStorage is in the scene; every caller checks for that
        /// before touching the player.
        /// </summary>
        private WorldMusicPlayer GetMusicPlayer()
        {
            var playlistDataStorage = GetPlaylistDataStorage();
            return playlistDataStorage != null ? playlistDataStorage.MusicPlayer : null;
        }

        /// <summary>
        /// Merges a song into the per-scene <see cref="PlaylistDataStorage.WorldPlayList"/> and mirrors it
        /// into this manager's own <see cref="_listSongs"/>, <see cref="_dicAudioClipBySongId"/> and
        /// <see cref="_dicSongIndexById"/> so advance-to-next and shuffle reference the same entries.
        ///
        /// When <paramref name="song"/>.id matches <see cref="CurrentSongId"/>, local playback is
        /// re-synced to the networked state.
        /// </summary>
        public void AddNewSong(SongData song, string playlistId = null, bool playNow = false)
        {
            // Label used only in log messages.
            var side = Object != null && Object.HasStateAuthority ? "Host" : "Client";

            if (song == null || string.IsNullOrEmpty(song.id))
            {
                Debug.LogWarning($"[NetworkAudioManager:{side}] AddNewSong: song is null or has no id. Skip.");
                return;
            }

            Debug.Log(
                $"[NetworkAudioManager:{side}] AddNewSong ▶ id={song.id}, name='{song.name}', " +
                $"playlistId={(string.IsNullOrEmpty(playlistId) ? "<null>" : playlistId)}, playNow={playNow}, " +
                $"currentListSongs={_listSongs.Count}, currentSongId={CurrentSongId}, isPlaying={IsPlaying}");

            // A song already cached is not merged again, but playNow still starts it through the
            // synced PlaySong.
            if (_dicAudioClipBySongId.ContainsKey(song.id))
            {
                Debug.Log($"[NetworkAudioManager:{side}] AddNewSong: song {song.id} already registered (dedup). playNow={playNow}.");
                if (playNow)
                {
                    PlaySong(song.id);
                }
                return;
            }

            var playlistDataStorage = GetPlaylistDataStorage();
            if (playlistDataStorage == null)
            {
                Debug.LogWarning($"[NetworkAudioManager:{side}] AddNewSong: PlaylistDataStorage not found. Skip.");
                return;
            }

            // The storage decides which playlist receives the song and returns its id. Null or
            // empty means the merge did not happen, and nothing is cached here.
            var resolvedPlaylistId = playlistDataStorage.AddNewSong(song, playlistId);
            if (string.IsNullOrEmpty(resolvedPlaylistId))
            {
                Debug.LogWarning($"[NetworkAudioManager:{side}] AddNewSong: storage merge failed (returned null). Skip.");
                return;
            }

            var playlistName = string.Empty;
            if (_worldPlayLists != null)
            {
                // The playlist name becomes the track's artistName, matching InitWorldPlayLists;
                // if the resolved playlist is not in _worldPlayLists, the name stays empty.
                var playlist = _worldPlayLists.Find(p => p != null && p.playlist_id == resolvedPlaylistId);
                if (playlist != null)
                {
                    playlistName = playlist.name;
                }
                else
                {
                    Debug.LogWarning($"[NetworkAudioManager:{side}] AddNewSong: resolvedPlaylistId={resolvedPlaylistId} not visible in _worldPlayLists (reference mismatch?). artistName left empty.");
                }
            }
            else
            {
                Debug.LogWarning($"[NetworkAudioManager:{side}] AddNewSong: _worldPlayLists is null — GetSongDuration will not resolve {song.id}. Was InitWorldPlayLists called?");
            }

            var track = new TracksData
            {
                songId = song.id,
                songName = song.name,
                artistName = playlistName,
                fileName = song.resource_key,
                genreName = song.metadata?.custom?.artStyle != null && song.metadata.custom.artStyle.Count > 0
                    ? song.metadata.custom.artStyle[0]
                    : "Default",
                resource = null
            };

            // Appending keeps existing indexes unchanged, so _currentIndex still points at the
            // same song. Example: with 7 songs cached, the new song gets index 7.
            var idx = _listSongs.Count;
            _dicSongIndexById[song.id] = idx;
            _listSongs.Add(track);
            _dicAudioClipBySongId[song.id] = track;

            // GetSongDuration searches _worldPlayLists, so the duration is found only if the
            // storage merge is visible through that list. A zero result here means a zero-length
            // playback timer when this song plays.
            var duration = GetSongDuration(song.id);
            Debug.Log(
                $"[NetworkAudioManager:{side}] AddNewSong ✔ registered song {song.id} " +
                $"(name='{song.name}', artist='{playlistName}', genre='{track.genreName}', index={idx}). " +
                $"Total listSongs={_listSongs.Count}, resolvedDuration={duration:0.00}s.");

            if (duration <= 0f)
            {
                Debug.LogWarning($"[NetworkAudioManager:{side}] AddNewSong: duration for {song.id} resolved to 0 — playback timer would be 0 when this song plays. Check artifacts/_worldPlayLists sharing.");
            }

            // If the host switched to this song before this peer had it cached, the earlier sync
            // could not find its track. Re-syncing now lets this peer catch up.
            var isCurrent = string.Equals(song.id, CurrentSongId.ToString(), StringComparison.Ordinal);
            if (isCurrent)
            {
                Debug.Log(
                    $"[NetworkAudioManager:{side}] AddNewSong: added song IS the current networked song " +
                    $"(CurrentSongId={CurrentSongId}, isPlaying={IsPlaying}) → reconciling playback to catch up (race fix).");
                SyncPlaybackToNetworkState();
            }

            // The current song needs no new play request, because the sync above already handled
            // it.
            if (playNow && !isCurrent)
            {
                Debug.Log($"[NetworkAudioManager:{side}] AddNewSong: playNow=true → requesting synced PlaySong({song.id}).");
                PlaySong(song.id);
            }
        }

        /// <summary>
        /// Returns null when the current id is not cached, or when the last sync has not confirmed
        /// this song as the one playing locally.
        /// </summary>
        public string GetGenreNameCurrent()
        {
            var songId = CurrentSongId.ToString();
            if (!_dicAudioClipBySongId.TryGetValue(songId, out var track))
            {
                Debug.LogWarning($"[NetworkAudioManager] SongId {songId} not found in dictionary.");
                return null;
            }

            return string.Equals(_tracksIdPlaying, songId) ? track.genreName : null;
        }

        /// <summary>
        /// Returns the first positive duration found for the id across all playlists, else 0.
        /// Callers treat 0 as unknown, and GetCurrentTimeAndLength then reports the song as not
        /// live.
        /// </summary>
        public float GetSongDuration(string songId)
        {
            if (_worldPlayLists == null) return 0f;
            foreach (var playlist in _worldPlayLists)
            {
                if (playlist.songs != null)
                {
                    var song = playlist.songs.Find(s => s.id == songId);
                    if (song != null && song.Duration > 0f)
                    {
                        return song.Duration;
                    }
                }
            }

            Debug.LogWarning($"[NetworkAudioManager] GetSongDuration: SongId {songId} duration not found.");
            return 0f;
        }

        /// <summary>
        /// Derives position from networked state rather than the audio source, so all peers compute
        /// about the same value. Not live means no song, a failed download, or an unknown duration.
        /// Example: a 200 s song with 150 s left on the timer gives 50 s elapsed; paused with 120 s
        /// saved, it gives 80 s.
        /// </summary>
        public (bool IsLive, float CurrentTimeSeconds, float TotalDurationSeconds) GetCurrentTimeAndLength()
        {
            var songId = CurrentSongId.ToString();
            if (string.IsNullOrEmpty(songId))
            {
                return (false, 0, 0);
            }

            var pds = GetPlaylistDataStorage();
            if (pds != null && pds.Downloader != null && pds.Downloader.GetStatusForSong(songId) == DownloadStatus.Failed)
            {
                return (false, 0, 0);
            }

            var totalSeconds = GetSongDuration(songId);
            if (totalSeconds <= 0f)
            {
                return (false, 0, 0);
            }

            float elapsedSeconds = 0;
            if (IsPlaying)
            {
                // On clients the timer is read from replicated state, so the result follows the
                // host's countdown. A missing value counts as 0, which puts elapsed at the full
                // duration.
                var timerRemaining = PlaybackTimer.RemainingTime(Runner).GetValueOrDefault();
                elapsedSeconds = Mathf.Clamp(totalSeconds - timerRemaining, 0f, totalSeconds);
            }
            else
            {
                elapsedSeconds = Mathf.Clamp(totalSeconds - RemainingTimeOnPause, 0f, totalSeconds);
            }

            return (true, elapsedSeconds, totalSeconds);
        }

        /// <summary>
        /// Brings this peer's music player and UI in line with CurrentSongId and IsPlaying. It runs
        /// on render changes, on client spawn and after a late song registration. The order
        /// matters: switch the song, correct the position, then resume or pause, and only then
        /// raise UI events.
        /// </summary>
        private void SyncPlaybackToNetworkState()
        {
            var songId = CurrentSongId.ToString();
            Debug.Log($"[NetworkAudioManager] SyncPlaybackToNetworkState: SongId={songId}, IsPlaying={IsPlaying}");

            NotifySongPlayRequestedFromNetworkState(songId);

            var musicPlayer = GetMusicPlayer();

            if (musicPlayer != null)
            {
                if (!string.IsNullOrEmpty(songId))
                {
                    // Only switch songs when the networked SongId differs from the local one.
                    if (musicPlayer.CurrentSongId != songId)
                    {
                        Debug.Log($"[NetworkAudioManager] Sync Playback: play song {songId}");
                        musicPlayer.PlaySong(songId);
                    }

                    // While the player is still loading, position and play state are left for a
                    // later call.
                    if (!musicPlayer.IsLoading)
                    {
                        var (isLive, elapsedSeconds, _) = GetCurrentTimeAndLength();
                        if (isLive)
                        {
                            var localTime = musicPlayer.GetPlaybackProgress().elapsedTime;
                            // Half a second of drift is tolerated to avoid constant seeking.
                            // Example: with the network at 10.6 s, a local 10.2 s is left alone,
                            // while a local 9.9 s seeks to 10.6 s.
                            if (Mathf.Abs(localTime - elapsedSeconds) > 0.5f)
                            {
                                Debug.Log($"[NetworkAudioManager] Sync Playback: seek from {localTime} to {elapsedSeconds}");
                                musicPlayer.SeekTo(elapsedSeconds);
                            }
                        }

                        if (IsPlaying)
                        {
                            // Resumes only when the AudioSource on the player object is idle, so a
                            // song that is already playing is not restarted.
                            var audioSource = musicPlayer.GetComponent<AudioSource>();
                            if (audioSource != null && !audioSource.isPlaying)
                            {
                                Debug.Log($"[NetworkAudioManager] Sync Playback: resume playing");
                                musicPlayer.ResumeCurrentPlayback();
                            }
                        }
                        else
                        {
                            // Only pause when the local player is on the synced song.
                            if (musicPlayer.CurrentSongId == songId)
                            {
                                Debug.Log($"[NetworkAudioManager] Sync Playback: pause playing");
                                musicPlayer.PauseCurrentPlayback();
                            }
                        }
                    }
                }
                else
                {
                    Debug.Log($"[NetworkAudioManager] Sync Playback: stop playing");
                    // An empty networked id means stopped, so local playback ends.
                    musicPlayer.StopCurrentPlayback();
                }
            }

            // Fire events on StateAuthority and also on Clients for UI updates
            if (!string.IsNullOrEmpty(songId))
            {
                // UI events fire only for songs present in the local cache. An uncached id only
                // logs, and AddNewSong re-runs this sync once that song is added.
                if (_dicAudioClipBySongId.TryGetValue(songId, out var track))
                {
                    _tracksIdPlaying = songId;
                    if (IsPlaying)
                    {
                        Debug.Log($"[NetworkAudioManager] Callback: song playing/resumed SongId={songId}");
                        // While playing, the played, resumed and genre events are raised together
                        // on every change that reaches this method, not only when the song is new.
                        OnSongPlayed?.Invoke(track);
                        OnSongResumed?.Invoke(track.genreName);
                        OnGenreChanged?.Invoke(track.genreName);
                    }
                    else
                    {
                        Debug.Log($"[NetworkAudioManager] Callback: song paused SongId={songId}");
                        OnSongPaused?.Invoke();
                    }
                }
                else
                {
                    Debug.LogWarning($"[NetworkAudioManager] SyncPlaybackToNetworkState: TracksData not found for SongId={songId}");
                }
            }
            else
            {
                Debug.Log($"[NetworkAudioManager] Callback: stopped (no song)");
                OnSongStopped?.Invoke();
            }
        }

        /// <summary>
        /// Fires <see cref="OnSongPlayRequested"/> once per <c>(songId, PlaybackVersion)</c>
        /// pair while the networked state shows the song playing.
        /// </summary>
        private void NotifySongPlayRequestedFromNetworkState(string songId)
        {
            // Skips stopped and paused states. Resuming does not bump PlaybackVersion, so pausing
            // and resuming one playback does not fire the event again.
            if (string.IsNullOrEmpty(songId) || !IsPlaying)
            {
                return;
            }

            // Example: song A at version 3 fires once, and a later sync with A and 3 is ignored. A
            // at version 4 after a RepeatOne loop fires again.
            if (string.Equals(_lastPrewarmSongId, songId, StringComparison.Ordinal) &&
                _lastPrewarmPlaybackVersion == PlaybackVersion)
            {
                return;
            }

            _lastPrewarmSongId = songId;
            _lastPrewarmPlaybackVersion = PlaybackVersion;
            OnSongPlayRequested?.Invoke(songId);
        }
        
        /// <summary>
        /// Applies the networked seek on each peer by converting the fraction to seconds with the
        /// locally known duration, clamping the fraction to 0..1. With an unknown duration the
        /// player is not moved, but OnSongSeeked still fires.
        /// </summary>
        private void OnNetSeekChanged()
        {
            var songId = CurrentSongId.ToString();
            if (string.IsNullOrEmpty(songId)) return;

            var duration = GetSongDuration(songId);
            if (duration > 0f)
            {
                var musicPlayer = GetMusicPlayer();
                if (musicPlayer != null)
                {
                    var targetTime = Mathf.Clamp01(NetSeekPercent) * duration;
                    Debug.Log($"[NetworkAudioManager] Callback: seek to percent={NetSeekPercent}, time={targetTime}");
                    musicPlayer.SeekTo(targetTime);
                }
            }

            OnSongSeeked?.Invoke(NetSeekPercent);
        }

        /// <summary>
        /// Clears all playback state on the host. The empty song id makes every peer stop its
        /// player and raise OnSongStopped through the sync callback.
        /// </summary>
        private void Stop()
        {
            // Guard: only the Host (state authority) may mutate the networked state.
            if (!Object.HasStateAuthority) return;

            Debug.Log($"[NetworkAudioManager] Stop executed on StateAuthority Host");
            IsPlaying = false;
            CurrentSongId = string.Empty;
            RemainingTimeOnPause = 0;
            PlaybackTimer = TickTimer.None;
        }

        /// <summary>
        /// LoopPlaylist is also overwritten whenever the repeat mode changes, so a value set here
        /// lasts only until the next repeat change.
        /// </summary>
        public void SetLooping(bool loop)
        {
            if (Object == null || !Object.HasStateAuthority) return;
            Debug.Log($"[NetworkAudioManager] SetLooping: {loop}");
            LoopPlaylist = loop;
        }

        #region RPCs

        /// <summary>
        /// Entry point for play requests from any peer. An id not in the list gives index -1, which
        /// still plays the song but leaves _currentIndex unchanged.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_PlayCurrentSong(NetworkString<_32> songId)
        {
            if (!Object.HasStateAuthority) return;
            var index = _listSongs.FindIndex(s => string.Equals(s.songId, songId.ToString(), StringComparison.Ordinal));
            PlaySongInternal(songId.ToString(), index);
        }

        /// <summary>
        /// Starts a song on the host only. The timer runs for the song's full duration, the saved
        /// pause position is cleared, and the version bump marks a new start even for the same id.
        /// A negative index keeps the previous _currentIndex.
        /// </summary>
        private void PlaySongInternal(string songId, int index)
        {
            if (!Object.HasStateAuthority) return;

            var duration = GetSongDuration(songId);
            Debug.Log($"[NetworkAudioManager] PlaySongInternal: SongId={songId}, Index={index}, Duration={duration}");

            // Host invokes OnSongPlayRequested directly so listeners can start
            // preparing alongside the networked playback countdown.
            OnSongPlayRequested?.Invoke(songId);

            if (index >= 0) _currentIndex = index;
                
            CurrentSongId = songId;
            PlaybackTimer = TickTimer.CreateFromSeconds(Runner, duration);
            RemainingTimeOnPause = 0;
            IsPlaying = true;
            PlaybackVersion++;
        }

        /// <summary>
        /// Saves the seconds left before clearing the timer, so RPC_Resume can restart the
        /// countdown from the same spot. The call is ignored when already paused, which keeps the
        /// saved time from being overwritten with 0.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_Pause()
        {
            if (!Object.HasStateAuthority) return;
            if (!IsPlaying) return;

            RemainingTimeOnPause = PlaybackTimer.RemainingTime(Runner).GetValueOrDefault();
            PlaybackTimer = TickTimer.None;
            IsPlaying = false;
            Debug.Log($"[NetworkAudioManager] RPC_Pause: Paused playback. RemainingTimeOnPause={RemainingTimeOnPause}");
        }

        /// <summary>
        /// Restarts the timer from the saved remaining time; with nothing saved, it starts a
        /// full-length timer for the current song. PlaybackVersion is not bumped, so the prewarm
        /// event does not fire again.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_Resume()
        {
            if (!Object.HasStateAuthority) return;
            if (IsPlaying) return;

            var duration = GetSongDuration(CurrentSongId.ToString());
            var resumeTime = RemainingTimeOnPause > 0 ? RemainingTimeOnPause : duration;

            Debug.Log($"[NetworkAudioManager] RPC_Resume: Resuming playback at resumeTime={resumeTime}");
            PlaybackTimer = TickTimer.CreateFromSeconds(Runner, resumeTime);
            RemainingTimeOnPause = 0;
            IsPlaying = true;
        }

        /// <summary>
        /// Pausing first captures the remaining time, then Stop clears it together with the song
        /// id.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_Stop()
        {
            Debug.Log($"[NetworkAudioManager] RPC_Stop invoked");
            RPC_Pause();
            Stop();
        }

        /// <summary>
        /// Accepts any int. Values other than RepeatOne and RepeatAll take the Off branch in
        /// FixedUpdateNetwork, which stops at song end.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_SetRepeatMode(int mode)
        {
            if (!Object.HasStateAuthority) return;
            Debug.Log($"[NetworkAudioManager] RPC_SetRepeatMode: mode={mode}");
            RepeatModeVal = mode;
            LoopPlaylist = mode == (int)RepeatMode.RepeatOne;
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_SetShuffle(bool shuffle)
        {
            if (!Object.HasStateAuthority) return;
            Debug.Log($"[NetworkAudioManager] RPC_SetShuffle: shuffle={shuffle}");
            IsShuffle = shuffle;
        }

        /// <summary>
        /// Moves the host's countdown to match a fraction of the song. Example: 0.25 of a 200 s
        /// song gives a 50 s target and 150 s remaining. If playing, the timer restarts at 150 s;
        /// if paused, 150 s is stored for resume. NetSeekPercent is set last so peers move their
        /// players.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_SeekSongToPercent(float percent)
        {
            if (!Object.HasStateAuthority) return;
            if (string.IsNullOrEmpty(CurrentSongId.ToString())) return;

            var duration = GetSongDuration(CurrentSongId.ToString());
            var targetTime = percent * duration;
            var remainingTime = duration - targetTime;

            Debug.Log($"[NetworkAudioManager] RPC_SeekSongToPercent: percent={percent}, targetTime={targetTime}, remainingTime={remainingTime}, IsPlaying={IsPlaying}");

            if (IsPlaying)
            {
                PlaybackTimer = TickTimer.CreateFromSeconds(Runner, remainingTime);
                RemainingTimeOnPause = 0f;
            }
            else
            {
                PlaybackTimer = TickTimer.None;
                RemainingTimeOnPause = remainingTime;
            }

            NetSeekPercent = percent;
        }

        #endregion

        #region Public API

        /// <summary>
        /// The getter shows replicated state, while the setter only sends a request, so the getter
        /// reflects a new value only after the host applies it. The setter needs a spawned object.
        /// </summary>
        public bool Shuffle
        {
            get => IsShuffle;
            set
            {
                if (Object != null)
                {
                    Debug.Log($"[NetworkAudioManager] Request SetShuffle: {value}");
                    RPC_SetShuffle(value);
                }
            }
        }

        public RepeatMode Repeat
        {
            get => (RepeatMode)RepeatModeVal;
            set
            {
                if (Object != null)
                {
                    Debug.Log($"[NetworkAudioManager] Request SetRepeatMode: {value}");
                    RPC_SetRepeatMode((int)value);
                }
            }
        }

        /// <summary>
        /// Caches the index locally and raises OnSongPlayRequested on the requesting peer right
        /// away, then asks the host. On the host it is raised again in PlaySongInternal.
        /// </summary>
        public void PlaySong(string songId)
        {
            if (string.IsNullOrEmpty(songId))
            {
                Debug.LogWarning("[NetworkAudioManager] songId is null or empty. Skip PlaySong.");
                return;
            }

            var index = _listSongs.FindIndex(s => string.Equals(s.songId, songId, StringComparison.Ordinal));
            if (index >= 0)
            {
                _currentIndex = index;
            }

            Debug.Log($"[NetworkAudioManager] PlaySong request: SongId={songId}, index={_currentIndex}");
            // Invoke when host triggers to play new song
            OnSongPlayRequested?.Invoke(songId);
            RPC_PlayCurrentSong(songId);
        }

        public void PauseCurrentSong()
        {
            Debug.Log($"[NetworkAudioManager] PauseCurrentSong requested");
            Pause();
        }

        /// <summary>
        /// With no current song, it starts from the cached index or the first song. PlayByIndex
        /// only has an effect on the host, because PlaySongInternal returns early on clients.
        /// </summary>
        public void ResumeCurrentSong()
        {
            Debug.Log($"[NetworkAudioManager] ResumeCurrentSong requested");
            if (string.IsNullOrEmpty(CurrentSongId.ToString()))
            {
                Debug.Log($"[NetworkAudioManager] CurrentSongId is empty during resume. Playing from index or fallback.");
                if (_currentIndex >= 0 && _currentIndex < _listSongs.Count)
                {
                    PlayByIndex(_currentIndex);
                }
                else if (_listSongs.Count > 0)
                {
                    PlayByIndex(0);
                }
            }
            else
            {
                Resume();
            }
        }

        public void StopCurrentSong()
        {
            Debug.Log($"[NetworkAudioManager] StopCurrentSong requested");
            RPC_Stop();
        }

        public void Next()
        {
            RPC_Next();
        }

        public void Prev()
        {
            RPC_Prev();
        }
        
        /// <summary>
        /// An empty id counts as failed, so it is never chosen. Otherwise only a Failed download
        /// status excludes a song, and a missing storage or downloader counts as not failed.
        /// </summary>
        private bool IsSongFailed(string songId)
        {
            if (string.IsNullOrEmpty(songId))
            {
                return true;
            }

            var playlistDataStorage = GetPlaylistDataStorage();
            return playlistDataStorage != null && playlistDataStorage.Downloader != null && playlistDataStorage.Downloader.GetStatusForSong(songId) == DownloadStatus.Failed;
        }
        
        /// <summary>
        /// Next-song logic on the host. It recovers _currentIndex from CurrentSongId if needed.
        /// Then RepeatOne replays the current song, shuffle tries random picks, and otherwise it
        /// walks forward, skipping songs whose download failed.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_Next()
        {
            if (!Object.HasStateAuthority) return;
            
            if (!HasSongs())
            {
                Debug.LogWarning("[NetworkAudioManager] Song list is empty. Cannot go Next.");
                return;
            }

            if (_currentIndex < 0)
            {
                var curId = CurrentSongId.ToString();
                if (!string.IsNullOrEmpty(curId))
                {
                    _currentIndex = _listSongs.FindIndex(s => string.Equals(s.songId, curId, StringComparison.Ordinal));
                }
            }

            Debug.Log($"[NetworkAudioManager] Next requested. CurrentIndex={_currentIndex}, Repeat={Repeat}, Shuffle={Shuffle}");

            // RepeatOne falls through to the other branches when the current song's download
            // failed.
            if (Repeat == RepeatMode.RepeatOne && _currentIndex >= 0)
            {
                var currentSongId = _listSongs[_currentIndex].songId;
                if (!IsSongFailed(currentSongId))
                {
                    Debug.Log($"[NetworkAudioManager] Next: RepeatOne active, replaying same index");
                    PlayByIndex(_currentIndex);
                    return;
                }
            }

            if (Shuffle)
            {
                // Makes up to one random draw per song. Each draw ignores earlier results, so the
                // same failed index can come up repeatedly, and Stop ends playback if every draw
                // fails.
                for (var i = 0; i < _listSongs.Count; i++)
                {
                    var randomIndex = GetRandomNextIndexAvoidingCurrent();
                    if (!IsSongFailed(_listSongs[randomIndex].songId))
                    {
                        Debug.Log($"[NetworkAudioManager] Next: Shuffle active, selected index {randomIndex}");
                        PlayByIndex(randomIndex);
                        return;
                    }
                }
                Stop();
                return;
            }
            
            // The walk checks at most one song per list entry. Example: with 4 songs, current 3
            // and RepeatAll, it checks 0, 1, 2 and 3 in turn and stops if all failed. Without
            // RepeatAll, it stops as soon as it passes index 3.
            var safety = 0;
            var idx = _currentIndex;
            while (safety < _listSongs.Count)
            {
                idx = (idx >= 0) ? idx + 1 : 0;
                if (idx >= _listSongs.Count)
                {
                    if (Repeat == RepeatMode.RepeatAll)
                    {
                        idx = 0;
                    }
                    else
                    {
                        Debug.Log($"[NetworkAudioManager] Next: Reached end of playlist. No RepeatAll. Stopping.");
                        Stop();
                        return;
                    }
                }
                
                if (!IsSongFailed(_listSongs[idx].songId))
                {
                    PlayByIndex(idx);
                    return;
                }
                safety++;
            }
            
            Stop();
        }

        /// <summary>
        /// Mirrors RPC_Next but walks backward through the list.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_Prev()
        {
            if (!Object.HasStateAuthority) return;
            
            if (!HasSongs())
            {
                Debug.LogWarning("[NetworkAudioManager] Song list is empty. Cannot go Prev.");
                return;
            }

            if (_currentIndex < 0)
            {
                var curId = CurrentSongId.ToString();
                if (!string.IsNullOrEmpty(curId))
                {
                    _currentIndex = _listSongs.FindIndex(s => string.Equals(s.songId, curId, StringComparison.Ordinal));
                }
            }

            Debug.Log($"[NetworkAudioManager] Prev requested. CurrentIndex={_currentIndex}, Repeat={Repeat}, Shuffle={Shuffle}");

            if (Repeat == RepeatMode.RepeatOne && _currentIndex >= 0)
            {
                var currentSongId = _listSongs[_currentIndex].songId;
                if (!IsSongFailed(currentSongId))
                {
                    Debug.Log($"[NetworkAudioManager] Prev: RepeatOne active, replaying same index");
                    PlayByIndex(_currentIndex);
                    return;
                }
            }

            if (Shuffle)
            {
                for (var i = 0; i < _listSongs.Count; i++)
                {
                    var randomIndex = GetRandomNextIndexAvoidingCurrent();
                    if (!IsSongFailed(_listSongs[randomIndex].songId))
                    {
                        Debug.Log($"[NetworkAudioManager] Prev: Shuffle active, selected index {randomIndex}");
                        PlayByIndex(randomIndex);
                        return;
                    }
                }
                Stop();
                return;
            }
            
            var safety = 0;
            var idx = _currentIndex;
            while (safety < _listSongs.Count)
            {
                // From index 0 this gives -1, which wraps to the last song under RepeatAll and
                // stops otherwise. From -1 (no position) it starts at 0.
                idx = (idx >= 0) ? idx - 1 : 0;
                if (idx < 0)
                {
                    if (Repeat == RepeatMode.RepeatAll)
                    {
                        idx = _listSongs.Count - 1;
                    }
                    else
                    {
                        Debug.Log($"[NetworkAudioManager] Prev: At start of playlist. No RepeatAll. Stopping.");
                        Stop();
                        return;
                    }
                }
                
                if (!IsSongFailed(_listSongs[idx].songId))
                {
                    PlayByIndex(idx);
                    return;
                }
                safety++;
            }
            
            Stop();
        }

        /// <summary>
        /// Validates the index and hands the song to PlaySongInternal, which only acts on the host.
        /// </summary>
        private void PlayByIndex(int index)
        {
            if (!HasSongs())
            {
                Debug.LogWarning("[NetworkAudioManager] Song list is empty. Cannot play by index.");
                return;
            }

            if (index < 0 || index >= _listSongs.Count)
            {
                Debug.LogWarning($"[NetworkAudioManager] Index out of range: {index}");
                return;
            }

            var track = _listSongs[index];
            if (track == null)
            {
                Debug.LogWarning($"[NetworkAudioManager] Song at index {index} is null.");
                return;
            }

            Debug.Log($"[NetworkAudioManager] PlayByIndex: Index={index}, SongId={track.songId}, Name={track.songName}");
            PlaySongInternal(track.songId, index);
        }

        /// <summary>
        /// With one song or no known position, any index is accepted. Otherwise it redraws while it
        /// hits the current index, up to eleven draws, then takes whatever came up. With an empty
        /// list, Random.Range(0, 0) returns 0, so callers check for songs first.
        /// </summary>
        private int GetRandomNextIndexAvoidingCurrent()
        {
            if (_listSongs.Count <= 1 || _currentIndex < 0)
            {
                return UnityEngine.Random.Range(0, _listSongs.Count);
            }

            int randomIndex;
            const int maxTries = 10;
            var tries = 0;
            do
            {
                randomIndex = UnityEngine.Random.Range(0, _listSongs.Count);
                tries++;
            }
            while (tries <= maxTries && randomIndex == _currentIndex);

            return randomIndex;
        }

        private bool HasSongs()
        {
            return _listSongs != null && _listSongs.Count > 0;
        }

        /// <summary>
        /// Formats the derived position as minutes and zero-padded seconds. Example: 125.7 s
        /// becomes "2:05". A song that is not live shows "0:00" for both values.
        /// </summary>
        public (string elapsedTime, string totalTime) GetSongElapsedTimeAndLength()
        {
            var (isLive, currentSeconds, totalSeconds) = GetCurrentTimeAndLength();
            if (!isLive)
            {
                return ("0:00", "0:00");
            }

            var currentMinutes = Mathf.FloorToInt(currentSeconds / 60f);
            var currentSecs = Mathf.FloorToInt(currentSeconds % 60f);

            var totalMinutes = Mathf.FloorToInt(totalSeconds / 60f);
            var totalSecs = Mathf.FloorToInt(totalSeconds % 60f);

            var currentStr = $"{currentMinutes}:{currentSecs:00}";
            var totalStr = $"{totalMinutes}:{totalSecs:00}";

            return (currentStr, totalStr);
        }

        /// <summary>
        /// Fraction of the song played, clamped to 0..1, taken from the same derived position as
        /// the time display.
        /// </summary>
        public float GetSongPlayedPercent()
        {
            var (isLive, currentSeconds, totalSeconds) = GetCurrentTimeAndLength();
            if (!isLive || totalSeconds <= 0)
            {
                return 0f;
            }

            return Mathf.Clamp01(currentSeconds / totalSeconds);
        }

        public void SeekSongToPercent(float percent)
        {
            Debug.Log($"[NetworkAudioManager] Seek requested: percent={percent}");
            RPC_SeekSongToPercent(percent);
        }

        /// <summary>
        /// Leaves fresh empty caches after despawn. EnsurePlaylistInitialized or InitWorldPlayLists
        /// must refill them before next, previous or genre lookups work again.
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            Debug.Log($"[NetworkAudioManager] Despawned from NetworkRunner");
            base.Despawned(runner, hasState);
            _dicAudioClipBySongId = new Dictionary<string, TracksData>();
            _listSongs = new List<TracksData>();
            _dicSongIndexById = new Dictionary<string, int>();
        }

        #endregion

        /// <summary>
        /// Sends the inspector value of _currentSongId as the song to play, not the song at
        /// _currentIndex.
        /// </summary>
        [ContextMenu("ReplayAtCurrentIndex")]
        public void ReplayAtCurrentIndex()
        {
            RPC_PlayCurrentSong(_currentSongId);
        }

        /// <summary>
        /// Goes straight to the RPC; PauseCurrentSong and the playback-failure handler both route
        /// through here.
        /// </summary>
        [ContextMenu("Pause")]
        public void Pause()
        {
            RPC_Pause();
        }

        [ContextMenu("Resume")]
        public void Resume()
        {
            RPC_Resume();
        }
    }
}
