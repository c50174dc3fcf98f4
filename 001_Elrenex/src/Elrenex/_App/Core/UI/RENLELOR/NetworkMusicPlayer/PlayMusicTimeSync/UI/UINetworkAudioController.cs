/*
 * Runs the in-world music player panel: it builds one list item per song, shows the current song's
 * name, time and progress, and sends play, pause, next, previous, shuffle, repeat and seek
 * requests. When the NetworkAudioManager's networked object is valid, requests go to it; otherwise
 * they go to the local player held by PlaylistDataStorage. OnEnable subscribes to static network
 * events and to the storage's current player and downloader instances, finds the manager, builds
 * the track list, and only then mirrors the networked state, because that lookup needs the list to
 * exist. OnDisable removes every subscription. Enabling the panel also opens a world detail window
 * for the current world or the user's home.
 */
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using VContainer;
using Fusion;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex.Core.Ioc;
using Elrenex.Core.GameState;
using Elrenex.Shared.DataStorage;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using TORREBEX.UI.Features.Common;
using UnityEngine;
using UnityEngine.UI;
using Elrenex.Shared.Datas;
using System.Threading.Tasks;
using System.Threading;
using RENLELOR.Features.MainMenu;

namespace Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync.UI
{
    /// <summary>
    /// Panel controller. Most state lives in the track-item dictionary and the cached song id, and
    /// every handler below reads or writes them.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class UINetworkAudioController : MonoBehaviour
    {
        /// <summary>
        /// Transport controls. The _goPlay and _goPause objects are the visible icons, and each
        /// handler keeps them consistent with _tgPlay.
        /// </summary>
        [Header("Music Control")]
        [SerializeField] Toggle _tgPlay;
        [SerializeField] Button _btnNext;
        [SerializeField] Button _btnPrev;
        [SerializeField] Toggle btnShuffle;

        [SerializeField] Button btnRepeat;
        [SerializeField] Image imageRepeat;

        [SerializeField] SliderWithEvents _sliderCurrentTrack;
        [SerializeField] LoadingBarGradient loadingBarGradient;

        [SerializeField] TextMeshProUGUI _tmpTimeElapsed;
        [SerializeField] TextMeshProUGUI _tmpTimeLength;
        [SerializeField] TextMeshProUGUI _tmpSongName;
        [SerializeField] TextMeshProUGUI _tmpArtistName;
        [SerializeField] TextMeshProUGUI tmpSongTime;
        [SerializeField] List<Sprite> _listImageBackground = new();
        [SerializeField] Image imgSong;

        [SerializeField] GameObject _goPlay;
        [SerializeField] GameObject _goPause;

        /// <summary>
        /// Found by search in OnEnable rather than injected. It can exist before its networked
        /// object is valid, which is why UseNetwork checks Object as well.
        /// </summary>
        NetworkAudioManager _networkAudioManager;

        [Header("Scroll Music")]
        [SerializeField] Transform _scrollContentParent;
        [SerializeField] ScrollRect _scrollRect;
        [SerializeField] UITracksItemController _uiTracksItemControllerPrefab;
        /// <summary>
        /// Maps a song id to its list item. Lookups from next/prev search, selection, download
        /// status and scrolling all pass through here, so a song with no entry is treated as
        /// unavailable.
        /// </summary>
        Dictionary<string, UITracksItemController> _dicTrackItemsBySongId = new();

        /// <summary>
        /// Supplies the playlists, the local music player, the downloader and the timeline storage.
        /// Each use below null-checks it.
        /// </summary>
        [Inject] PlaylistDataStorage _playlistDataStorage;

        /// <summary>
        /// Taken from the scroll content in Awake and passed to every track item, so selecting one
        /// item deselects the rest.
        /// </summary>
        ToggleGroup _toggleGroup;

        [SerializeField] Sprite stateOffSprite;
        [SerializeField] Sprite stateRepeatAllSprite;
        [SerializeField] Sprite stateRepeatOneSprite;

        [Inject] ClientDataStorage _clientDataStorage;
        [Inject] Elrenex.Service.Worlds.WorldServiceClient _worldServiceClient;
        [Inject] private ScreenManager _screenManager;
        [Inject] private WindowManager _windowManager;
        Coroutine _progressCoroutine;
        /// <summary>
        /// Raised around programmatic SelectTrack calls so that OnPlayTrackSelected returns at once
        /// while it is set. The list item's toggle callback then cannot start a second playback.
        /// </summary>
        bool _isSyncingSelection;
        /// <summary>
        /// True between OnSliderDown and OnSliderUp. While it is set, progress refreshes leave the
        /// slider and gradient alone so they do not fight the user's drag.
        /// </summary>
        bool _isDraggingSlider;
        Coroutine _scrollCoroutine;

        /// <summary>
        /// Network control applies only when the manager exists and its networked object is valid.
        /// Every control handler tests this before HasLocalPlayer, so the network takes priority
        /// whenever both are usable.
        /// </summary>
        bool UseNetwork => _networkAudioManager != null && _networkAudioManager.Object != null && _networkAudioManager.Object.IsValid;
        /// <summary>
        /// Fallback target for control requests when UseNetwork is false.
        /// </summary>
        bool HasLocalPlayer => _playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null;

        /// Subscribed player/downloader instances (may have been destroyed between scene reloads)
        WorldMusicPlayer _currentMusicPlayer;
        WorldPlayListDownloader _currentDownloader;
        PlaylistTimelineStorage _currentTimelineStorage;
        /// <summary>
        /// Last song this panel selected or requested. It is used when the network or local player
        /// reports no current song.
        /// </summary>
        string _currentPlayingSongId;

        /// <summary>
        /// Cached result of the home world lookup. It is filled on the first successful fetch and
        /// reused for the rest of this component's life.
        /// </summary>
        WorldData _userHomeWorldData;
        /// <summary>
        /// Replaced on every ShowWorldDetailWindow call. Cancelling the previous source makes an
        /// older, still-awaiting call stop at its next check.
        /// </summary>
        CancellationTokenSource _worldDetailCts;
        string _currentRequestWorldId;

        /// <summary>
        /// Completed by LoadTracks once the list is built. SetUIControllerAsync waits on it so that
        /// interactable changes also reach the track items. OnEnable replaces it and OnDisable
        /// cancels it.
        /// </summary>
        TaskCompletionSource<bool> _loadAllAudioTask = new();

        /// <summary>
        /// Runs once, before the first OnEnable, so the toggle group and scroll rect are resolved
        /// before LoadTracks or ScrollToSelected need them.
        /// </summary>
        void Awake()
        {
            _toggleGroup = _scrollContentParent.GetComponent<ToggleGroup>();
            // The search also covers inactive parents, so a scroll rect on a hidden ancestor is
            // still found.
            if (_scrollRect == null && _scrollContentParent != null)
            {
                _scrollRect = _scrollContentParent.GetComponentInParent<ScrollRect>(true);
            }
            // Starts with empty labels until a default or networked song fills them.
            _tmpSongName.SetText(string.Empty);
            _tmpArtistName.SetText(string.Empty);
            tmpSongTime.SetText(string.Empty);
        }

        /// <summary>
        /// Each enable rebuilds the subscriptions and the track list, then resyncs from the
        /// network. The panel therefore picks up a manager or playlist that appeared while it was
        /// hidden.
        /// </summary>
        void OnEnable()
        {
            // A fresh source on each enable. The one cancelled by the previous OnDisable cannot be
            // completed again.
            _loadAllAudioTask = new();

            // Event
            NetworkAudioManager.OnRepeatModeChanged += OnRepeatModeChanged;
            NetworkAudioManager.OnShuffleChanged += OnShuffleChanged;
            PlaylistDataStorage.OnPlayListLoaded += OnPlayListLoaded;
            NetworkAudioManager.OnSongPlayed += OnNetworkSongPlayed;
            NetworkAudioManager.OnSongPaused += OnNetworkSongPaused;
            NetworkAudioManager.OnSongStopped += OnSongStoped;
            NetworkAudioManager.OnSongResumed += OnSongResumed;
            NetworkAudioManager.OnSongSeeked += OnNetworkSongSeeked;

            // These listeners are added here and removed in OnDisable. Keeping the pair matched
            // stops repeated enables from stacking handlers.
            _tgPlay.onValueChanged.AddListener(OnTogglePlayValueChanged);
            _btnNext.onClick.AddListener(OnNextSong);
            _btnPrev.onClick.AddListener(OnPrevSong);

            // DelayButtonClick turns these buttons off for two seconds. Deactivating the object
            // stops that coroutine, which would otherwise leave the buttons disabled, so they are
            // turned back on here.
            if (_btnNext != null)
            {
                _btnNext.interactable = true;
            }
            if (_btnPrev != null)
            {
                _btnPrev.interactable = true;
            }

            btnShuffle.onValueChanged.AddListener(OnShuffleSong);
            btnRepeat.onClick.AddListener(OnRepeatSong);

            _sliderCurrentTrack.OnSliderDown += OnSliderDown;
            _sliderCurrentTrack.OnSliderUp += OnSliderUp;
            
            // Runs before the manager search and before LoadTracks so that download-status events
            // arriving during list building are already handled.
            SubscribeToPlaylistEvents();

            // When play scene loaded, find spawned instance manually
            _networkAudioManager = FindObjectOfType<NetworkAudioManager>(true);

            // The manager is first given the playlist, and then the item list is built.
            // SyncCurrentStateFromNetwork below relies on those items to select the networked
            // song.
            if (_playlistDataStorage != null && _playlistDataStorage.WorldPlayList != null && _playlistDataStorage.WorldPlayList.Count > 0)
            {
                if (_networkAudioManager != null)
                {
                    // Setup Playlist
                    _networkAudioManager.EnsurePlaylistInitialized(_playlistDataStorage.WorldPlayList);
                }

                LoadTracks(_playlistDataStorage.WorldPlayList);
            }

            // Sync State music
            SyncCurrentStateFromNetwork();
            // Fire-and-forget. The async method handles its own errors and cancellation.
            ShowCurrentWorldDetail();

            // Scroll to currently selected track item automatically
            if (_scrollCoroutine != null) StopCoroutine(_scrollCoroutine);
            // Any earlier scroll coroutine is stopped so that only one jump to the selected item
            // runs.
            _scrollCoroutine = StartCoroutine(ScrollToSelectedTrackCoroutine());
        }

        /// <summary>
        /// Chooses the world to show: the user's home, fetched through the service and cached, or
        /// the world the client storage reports as current.
        /// </summary>
        private async void ShowCurrentWorldDetail()
        {
            if (_clientDataStorage.IsInUserHome)
            {
                var userHomeData = await GetUserHomeWorldDataAsync();
                ShowWorldDetailWindow(userHomeData);
            }
            else
            {
                var worldData = _clientDataStorage.GetCurrentWorld();
                ShowWorldDetailWindow(worldData);
            }
        }

        /// <summary>
        /// Clears the stored current world on every call, even when the cached result is returned.
        /// It returns null when the profile has no home id, and the window call then does nothing.
        /// </summary>
        private async Task<WorldData> GetUserHomeWorldDataAsync()
        {
            _clientDataStorage.SetCurrentWorld(null);

            // A hit on this cache skips the service request entirely.
            if (_userHomeWorldData != null) return _userHomeWorldData;

            var userHomeId = _clientDataStorage.PlayerProfile.UserHomeId;

            if (string.IsNullOrEmpty(userHomeId)) return null;

            var data = await _worldServiceClient.GetWorldByID(userHomeId);

            _userHomeWorldData = data;

            return data;
        }

        /// <summary>
        /// Hides the avatar window, waits for the main menu screen, then opens the world detail
        /// window parented to it. After every await, the method checks for cancellation and for a
        /// destroyed component (Unity's overloaded null test) before touching anything.
        /// categoryType is not read.
        /// </summary>
        private async void ShowWorldDetailWindow(WorldData worldData, string categoryType = null)
        {
            if (worldData == null) return;

            try
            {
                // Cancels any earlier request that is still pending. That request's Task.Delay
                // throws, or it returns at its next IsCancellationRequested check.
                _worldDetailCts?.Cancel();
                _worldDetailCts?.Dispose();
                _worldDetailCts = new CancellationTokenSource();
                var cancellationToken = _worldDetailCts.Token;
                _currentRequestWorldId = worldData.WorldId;
                
                // Close avatar window
                await _windowManager.Hide<global::RENLELOR.Features.MainMenu.Avatars.AvatarDetailWindow>();

                if (cancellationToken.IsCancellationRequested || this == null) return;

                MainMenuScreen menuScreen = null;
                // Up to three lookups with a 100 ms wait after each miss. A delay follows the
                // third miss too, so a missing screen gives up after about 300 ms.
                for (int i = 0; i < 3; i++)
                {
                    menuScreen = _screenManager.GetScreen<MainMenuScreen>();
                    if (menuScreen != null) break;
                    
                    Debug.LogWarning($"[WorldCategories] MainMenuScreen not found, retrying... ({i + 1}/{3})");
                    // Passing the token makes a newer request end this wait early through
                    // OperationCanceledException, which the catch below swallows.
                    await Task.Delay(100, cancellationToken);
                }

                if (cancellationToken.IsCancellationRequested || this == null) return;
                
                if (menuScreen == null)
                {
                    Debug.LogError("[WorldCategories] Transform main menu screen not found after retries");
                    return;
                }

                // The window is placed at the shared right-hand position and rotation, under the
                // menu screen's transform.
                var windowConfig = new WindowConfig()
                    .GetBuilder()
                    .WithPosition(WindowConstConfig.RightWindowTrans)
                    .WithRotation(WindowConstConfig.RightWindowRotation)
                    .WithParent(menuScreen.transform)
                    .Build();

                // Showing a window takes time, so the cancellation and destruction checks are
                // repeated after it before the data is filled in.
                var worldDetailWindow = await _windowManager.Show<WorldDetailWindow>(false, windowConfig);

                if (cancellationToken.IsCancellationRequested || this == null) return;
                
                if (worldDetailWindow != null)
                {
                    // The window's data comes from the WorldDetailController component. If that
                    // component is absent, the window is left without data.
                    var controller = worldDetailWindow.GetComponent<WorldDetailController>();
                    if (controller != null)
                    {
                        controller.SetData(worldData);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore cancellation
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[WorldCategories] Error showing world detail: {ex.Message}");
            }
        }

        /// <summary>
        /// Static storage event. The storage may now hold new player and downloader instances, so
        /// subscriptions are moved before the list is rebuilt from the new playlists.
        /// </summary>
        void OnPlayListLoaded(List<WorldPlayListData> playlists)
        {
            SubscribeToPlaylistEvents();

            // Shuffle and repeat UI are refreshed before LoadTracks, because the default-song
            // setup there only touches labels, the slider and the play toggle.
            SyncRepeatShuffleUI();

            if (_networkAudioManager != null)
            {
                _networkAudioManager.EnsurePlaylistInitialized(playlists);
            }

            // Rebuilding destroys the old items, so the scroll coroutine is restarted afterwards
            // to find the new selected item.
            LoadTracks(playlists);

            if (_scrollCoroutine != null) StopCoroutine(_scrollCoroutine);
            _scrollCoroutine = StartCoroutine(ScrollToSelectedTrackCoroutine());
        }


        /// <summary>
        /// Local player event. Unlike a user click, it comes with isToggled false, so the list
        /// selection is mirrored and the timeline loaded without another PlaySong request.
        /// </summary>
        void OnWorldSongPlayed(SongData songData)
        {
            // random play song image
            if (_listImageBackground != null && _listImageBackground.Count > 0)
            {
                int randomImg = UnityEngine.Random.Range(0, _listImageBackground.Count);
                imgSong.sprite = _listImageBackground[randomImg];
            }

            // songData is dereferenced without a null check.
            OnPlayTrackSelected(true, songData.id, isToggled: false);
        }
        /// <summary>
        /// Network counterpart of OnWorldSongPlayed. It takes the song id from the replicated track
        /// data and follows the same non-toggled path.
        /// </summary>
        void OnNetworkSongPlayed(Elrenex.Shared.Datas.TracksData tracksData)
        {
            // random play song image
            if (_listImageBackground != null && _listImageBackground.Count > 0)
            {
                int randomImg = UnityEngine.Random.Range(0, _listImageBackground.Count);
                imgSong.sprite = _listImageBackground[randomImg];
            }

            OnPlayTrackSelected(true, tracksData.songId, isToggled: false);
        }

        /// <summary>
        /// Local player stop. It shows the paused state, stops the progress loop, and refreshes the
        /// time once now and once at the end of the frame.
        /// </summary>
        void OnWorldSongStopped()
        {
            _tgPlay.SetIsOnWithoutNotify(false);
            _goPlay.SetActive(true);
            _goPause.SetActive(false);
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
            UpdateProgressUI();

            // This coroutine is not tracked, so it is not stopped with the progress coroutine. It
            // runs a single frame and then ends.
            StartCoroutine(DelayUpdateProgressUI());
        }

        /// <summary>
        /// Resume from the network. The progress loop restarts, and it keeps running while _tgPlay
        /// stays on, which is why the toggle is set first.
        /// </summary>
        void OnSongResumed(string genreName)
        {
            _tgPlay.SetIsOnWithoutNotify(true);
            _goPlay.SetActive(false);
            _goPause.SetActive(true);
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
            _progressCoroutine = StartCoroutine(UpdateSongProgress());
        }

        /// <summary>
        /// Network stop. It does the same as OnWorldSongStopped.
        /// </summary>
        void OnSongStoped()
        {
            _tgPlay.SetIsOnWithoutNotify(false);
            _goPlay.SetActive(true);
            _goPause.SetActive(false);
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
            UpdateProgressUI();

            //Delay Update UI
            StartCoroutine(DelayUpdateProgressUI());
        }

        /// <summary>
        /// Network pause. It refreshes only once, with no end-of-frame repeat as the stop handlers
        /// have.
        /// </summary>
        void OnNetworkSongPaused()
        {
            _tgPlay.SetIsOnWithoutNotify(false);
            _goPlay.SetActive(true);
            _goPause.SetActive(false);
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
            UpdateProgressUI();
        }

        /// <summary>
        /// Replicated seek. Values outside 0..1 are clamped, for example 1.3 becomes 1. The slider
        /// is left alone during a local drag, but the time labels are still refreshed.
        /// </summary>
        void OnNetworkSongSeeked(float percent)
        {
            if (!_isDraggingSlider)
            {
                _sliderCurrentTrack.SetValueWithoutNotify(Mathf.Clamp01(percent));
                loadingBarGradient.UpdateGradiant(Mathf.Clamp01(percent));
            }
            UpdateProgressUI();
        }

        /// <summary>
        /// Refreshes again after the frame's other updates, so a state change made later in the
        /// same frame still reaches the labels.
        /// </summary>
        IEnumerator DelayUpdateProgressUI()
        {
            yield return new WaitForEndOfFrame();

            // Update UI
            UpdateProgressUI();
        }

        /// <summary>
        /// Removes everything OnEnable added, in the same groups. The static events are the most
        /// important, since they would otherwise keep calling into this object after it is hidden.
        /// </summary>
        void OnDisable()
        {
            // Event
            NetworkAudioManager.OnRepeatModeChanged -= OnRepeatModeChanged;
            NetworkAudioManager.OnShuffleChanged -= OnShuffleChanged;
            PlaylistDataStorage.OnPlayListLoaded -= OnPlayListLoaded;
            NetworkAudioManager.OnSongPlayed -= OnNetworkSongPlayed;
            NetworkAudioManager.OnSongPaused -= OnNetworkSongPaused;
            NetworkAudioManager.OnSongStopped -= OnSongStoped;
            NetworkAudioManager.OnSongResumed -= OnSongResumed;
            NetworkAudioManager.OnSongSeeked -= OnNetworkSongSeeked;
            
            _tgPlay.onValueChanged.RemoveListener(OnTogglePlayValueChanged);
            _btnNext.onClick.RemoveListener(OnNextSong);
            _btnPrev.onClick.RemoveListener(OnPrevSong);
            btnShuffle.onValueChanged.RemoveListener(OnShuffleSong);
            btnRepeat.onClick.RemoveListener(OnRepeatSong);

            _sliderCurrentTrack.OnSliderDown -= OnSliderDown;
            _sliderCurrentTrack.OnSliderUp -= OnSliderUp;

            // Detaches from the cached player, downloader and timeline storage, and nulls them so
            // the next SubscribeToPlaylistEvents starts clean.
            UnsubscribeFromPlaylistEvents();

            if (_scrollCoroutine != null)
            {
                StopCoroutine(_scrollCoroutine);
                _scrollCoroutine = null;
            }

            // Cancels the load-wait so that a pending SetUIControllerAsync call ends through its
            // catch without applying an interactable change.
            try
            {
                _loadAllAudioTask.TrySetCanceled();
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Turns on or off every input on the panel: the transport controls, the slider, each track
        /// item, and the panel's CanvasGroup. The CanvasGroup also stops raycasts, so clicks pass
        /// through while the panel is disabled.
        /// </summary>
        void SetControlsInteractable(bool enable)
        {
            if (_tgPlay != null) _tgPlay.interactable = enable;
            if (_btnNext != null) _btnNext.interactable = enable;
            if (_btnPrev != null) _btnPrev.interactable = enable;
            if (btnRepeat != null) btnRepeat.interactable = enable;
            if (btnShuffle != null) btnShuffle.interactable = enable;

            // Block Slider Current Music
            if (_sliderCurrentTrack is Selectable selectableSlider) selectableSlider.interactable = enable;
            else if (_sliderCurrentTrack != null)
            {
                // The slider is not a Selectable itself here, so the Selectable on the same
                // GameObject is used, if there is one.
                var sel = _sliderCurrentTrack.GetComponent<Selectable>();

                if (sel != null) 
                    sel.interactable = enable;
            }

            // Block All Controller UiTrackItem List
            var trackControllers = _dicTrackItemsBySongId.Values;

            foreach (var item in trackControllers)
            {
                item?.SetControlsInteractable(enable);
            }

            // Block Main GameObject
            var cg = GetComponent<CanvasGroup>();
            // blocksRaycasts is switched together with interactable, so a disabled panel neither
            // reacts to clicks nor catches them.
            if (cg != null)
            {
                cg.interactable = enable;
                cg.blocksRaycasts = enable;
            }
        }

        /// <summary>
        /// Public entry point. It waits until LoadTracks has finished building the list so that the
        /// change also covers the new track items. If the wait is cancelled by OnDisable, the
        /// exception is swallowed and nothing is changed.
        /// </summary>
        public async void SetUIControllerAsync(bool enable)
        {
            try
            {
                await _loadAllAudioTask.Task;
                SetControlsInteractable(enable);
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Dragging starts. The progress loop stops so it does not move the slider under the user's
        /// finger.
        /// </summary>
        void OnSliderDown()
        {
            _isDraggingSlider = true;

            // Temporaliy stop the progress coroutine
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
        }

        /// <summary>
        /// The release commits the seek: a 0..1 slider value becomes a network percent seek or a
        /// local seek in seconds. The timeline is reloaded at the same offset, and the progress
        /// loop restarts.
        /// </summary>
        void OnSliderUp()
        {
            _isDraggingSlider = false;

            // zero to one
            float percent = _sliderCurrentTrack.value;

            // The network seeks by percent. The local player needs seconds, so its total length
            // from GetPlaybackProgress is multiplied in: 0.25 of a 200 s song seeks to 50 s.
            if (UseNetwork)
            {
                _networkAudioManager.SeekSongToPercent(percent);
            }
            else if (HasLocalPlayer)
            {
                // local player uses the total seconds math
                float total = _playlistDataStorage.MusicPlayer.GetPlaybackProgress().Item2;
                _playlistDataStorage.MusicPlayer.SeekTo(percent * total);
            }

            // The timeline is reloaded only when the local player knows its current song and that
            // song has a list item. The same seconds value is used so the timeline lines up with
            // the audio.
            if (HasLocalPlayer && !string.IsNullOrEmpty(_playlistDataStorage.MusicPlayer.CurrentSongId) &&
                _dicTrackItemsBySongId.TryGetValue(_playlistDataStorage.MusicPlayer.CurrentSongId, out var controller))
            {
                float total = _playlistDataStorage.MusicPlayer.GetPlaybackProgress().Item2;
                LoadTimelineData(controller.PlaylistData.playlist_id, controller.SongData.id, percent * total);
            }

            //Restart the coroutine progress after drag
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
            // The loop is restarted even when paused. It exits at once if _tgPlay is off.
            _progressCoroutine = StartCoroutine(UpdateSongProgress());
        }

        /// <summary>
        /// Blocks repeated clicks on a button for two seconds and then turns it back on. Each click
        /// starts its own coroutine.
        /// </summary>
        IEnumerator DelayButtonClick(Button button)
        {
            button.interactable = false;

            // delay time
            yield return new WaitForSeconds(2);

            button.interactable = true;
        }

        /// <summary>
        /// Picks the next playable song and asks the network, or else the local player, to play it.
        /// The button cooldown applies even when no song was found.
        /// </summary>
        void OnNextSong()
        {
            // Returns null if nothing is playable in the current repeat and shuffle mode.
            string nextId = GetNextValidSongId();

            if (!string.IsNullOrEmpty(nextId))
            {
                // Cached before playback starts, so a later lookup that finds no network or player
                // song still has the right id.
                _currentPlayingSongId = nextId;

                if (UseNetwork)
                {
                    _networkAudioManager.PlaySong(nextId);
                }
                else if (HasLocalPlayer)
                {
                    _playlistDataStorage.MusicPlayer.PlaySong(nextId);
                }
            }

            // The button is locked even if no next song was found.
            StartCoroutine(DelayButtonClick(_btnNext));
        }

        /// <summary>
        /// Mirror of OnNextSong that moves backwards through the list.
        /// </summary>
        void OnPrevSong()
        {
            string prevId = GetPrevValidSongId();

            if (!string.IsNullOrEmpty(prevId))
            {
                _currentPlayingSongId = prevId;

                if (UseNetwork)
                {
                    _networkAudioManager.PlaySong(prevId);
                }
                else if (HasLocalPlayer)
                {
                    _playlistDataStorage.MusicPlayer.PlaySong(prevId);
                }
            }

            StartCoroutine(DelayButtonClick(_btnPrev));
        }

        /// <summary>
        /// Finds the song id to play after the current one. A song is playable only if it has a
        /// list item that is not loading and whose music download has not failed. The order of
        /// checks is repeat-one, then shuffle, then the next index in list order.
        /// </summary>
        private string GetNextValidSongId()
        {
            if (_playlistDataStorage == null || _playlistDataStorage.MusicPlayer == null) return null;

            var player = _playlistDataStorage.MusicPlayer;
            var allSongs = player.GetAllSongs();

            if (allSongs.Count == 0) return null;

            // Reads the current song from the network when it is in control, otherwise from the
            // local player. The song list itself always comes from the local player.
            string currentSongId = UseNetwork && _networkAudioManager != null
                ? _networkAudioManager.CurrentSongId.ToString()
                : player.CurrentSongId;

            // If both players report no song, the last song this panel selected is used. If there
            // is none, the first song is used, so the search starts from index 0.
            if (string.IsNullOrEmpty(currentSongId))
            {
                currentSongId = _currentPlayingSongId;
            }
            
            if (string.IsNullOrEmpty(currentSongId) && allSongs.Count > 0)
            {
                currentSongId = allSongs[0].id;
            }

            // -1 when the current id is not in the list. The normal search below then starts at
            // index 0.
            int currentIndex = allSongs.FindIndex(s => s.id == currentSongId);
            // Repeat mode and shuffle come from the same source as the current song, so the
            // network's settings win while it is in control.
            var repeatMode = UseNetwork && _networkAudioManager != null ? _networkAudioManager.Repeat : player.RepeatMode;
            bool isShuffle = UseNetwork && _networkAudioManager != null ? _networkAudioManager.Shuffle : player.IsShuffle;

            // Repeat One
            if (repeatMode == RepeatMode.RepeatOne && currentIndex >= 0)
            {
                // Repeat One returns the same song only when it is playable. Otherwise the method
                // falls through to the shuffle or next-in-order search.
                string sameId = allSongs[currentIndex].id;
                if (_dicTrackItemsBySongId.TryGetValue(sameId, out var sameController)
                    && !sameController.IsLoading && sameController.MusicDownloadStatus != DownloadStatus.Failed)
                {
                    return sameId;
                }
            }

            //Shuffle
            if (isShuffle)
            {
                // Random start, then a circular walk: with 5 songs and a start of 3, the order is
                // 3, 4, 0, 1, 2. Every song is tried once, and the current song can be picked
                // again.
                int randomStart = UnityEngine.Random.Range(0, allSongs.Count);
                for (int i = 0; i < allSongs.Count; i++)
                {
                    int randomIndex = (randomStart + i) % allSongs.Count;
                    string tryId = allSongs[randomIndex].id;
                    
                    if (_dicTrackItemsBySongId.TryGetValue(tryId, out var tryController)
                        && !tryController.IsLoading 
                        && tryController.MusicDownloadStatus != DownloadStatus.Failed)
                    {
                        return tryId;
                    }
                }
                // Shuffle never falls through to the ordered search. Null here means no song was
                // playable.
                return null;
            }

            // Normal next
            int searchIndex = currentIndex;
            // At most Count attempts. With RepeatAll the walk can wrap back to the current song,
            // and it is returned if it is still playable.
            for (int checkCount = 0; checkCount < allSongs.Count; checkCount++)
            {
                // With 4 songs and current index 3, the step reaches 4. With repeat off that
                // returns null, and with RepeatAll it wraps to 0. A current index of -1 starts at
                // 0.
                searchIndex = (searchIndex >= 0) ? (searchIndex + 1) : 0;

                if (searchIndex >= allSongs.Count)
                {
                    if (repeatMode == RepeatMode.RepeatAll)
                    {
                        searchIndex = 0;
                    }
                    else
                    {
                        return null;
                    }
                }

                // Unplayable songs are skipped and the walk moves on.
                string tryId = allSongs[searchIndex].id;
                if (_dicTrackItemsBySongId.TryGetValue(tryId, out var tryController)
                    && !tryController.IsLoading && tryController.MusicDownloadStatus != DownloadStatus.Failed)
                {
                    return tryId;
                }
            }

            // Reached when all Count attempts found nothing playable.
            return null;
        }

        /// <summary>
        /// Same rules as GetNextValidSongId: repeat-one, then shuffle, then the previous playable
        /// song in list order.
        /// </summary>
        private string GetPrevValidSongId()
        {
            if (_playlistDataStorage == null || _playlistDataStorage.MusicPlayer == null) return null;

            var player = _playlistDataStorage.MusicPlayer;
            var allSongs = player.GetAllSongs();

            if (allSongs.Count == 0) return null;

            string currentSongId = UseNetwork && _networkAudioManager != null
                ? _networkAudioManager.CurrentSongId.ToString()
                : player.CurrentSongId;

            if (string.IsNullOrEmpty(currentSongId))
            {
                currentSongId = _currentPlayingSongId;
            }

            if (string.IsNullOrEmpty(currentSongId) && allSongs.Count > 0)
            {
                currentSongId = allSongs[0].id;
            }

            // -1 when the current song is not listed. The first backward step then lands on 0
            // instead of -1.
            int currentIndex = allSongs.FindIndex(s => s.id == currentSongId);
            var repeatMode = UseNetwork && _networkAudioManager != null ? _networkAudioManager.Repeat : player.RepeatMode;
            bool isShuffle = UseNetwork && _networkAudioManager != null ? _networkAudioManager.Shuffle : player.IsShuffle;

            // Repeat One
            if (repeatMode == RepeatMode.RepeatOne && currentIndex >= 0)
            {
                string sameId = allSongs[currentIndex].id;
                if (_dicTrackItemsBySongId.TryGetValue(sameId, out var sameController)
                    && !sameController.IsLoading && sameController.MusicDownloadStatus != DownloadStatus.Failed)
                {
                    return sameId;
                }
            }

            // Shuffle
            if (isShuffle)
            {
                int randomStart = UnityEngine.Random.Range(0, allSongs.Count);
                for (int i = 0; i < allSongs.Count; i++)
                {
                    int randomIndex = (randomStart + i) % allSongs.Count;
                    string tryId = allSongs[randomIndex].id;
                    
                    if (_dicTrackItemsBySongId.TryGetValue(tryId, out var tryController)
                        && !tryController.IsLoading 
                        && tryController.MusicDownloadStatus != DownloadStatus.Failed)
                    {
                        return tryId;
                    }
                }
                return null;
            }

            // Normal Prev
            int searchIndex = currentIndex;
            for (int checkCount = 0; checkCount < allSongs.Count; checkCount++)
            {
                // From index 0 the step gives -1. RepeatAll wraps to the last index, for example 3
                // of 4 songs; with repeat off the search stops with null.
                searchIndex = (searchIndex >= 0) ? (searchIndex - 1) : 0;

                if (searchIndex < 0)
                {
                    if (repeatMode == RepeatMode.RepeatAll)
                    {
                        searchIndex = allSongs.Count - 1;
                    }
                    else
                    {
                        return null;
                    }
                }

                string tryId = allSongs[searchIndex].id;
                if (_dicTrackItemsBySongId.TryGetValue(tryId, out var tryController)
                    && !tryController.IsLoading && tryController.MusicDownloadStatus != DownloadStatus.Failed)
                {
                    return tryId;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the toggle's new value to whichever player is in control. The toggle is later
        /// re-set by OnShuffleChanged without notification, so that echo does not loop back here.
        /// </summary>
        void OnShuffleSong(bool isOn)
        {
            if (UseNetwork)
            {
                _networkAudioManager.Shuffle = isOn;
            }
            else if (HasLocalPlayer)
            {
                _playlistDataStorage.MusicPlayer.IsShuffle = isOn;
            }
        }

        /// <summary>
        /// Cycles the repeat mode Off → RepeatAll → RepeatOne → Off. Any other value is kept as it
        /// is.
        /// </summary>
        void OnRepeatSong()
        {
            if (UseNetwork)
            {
                var network = _networkAudioManager;
                RepeatMode mode = _networkAudioManager.Repeat switch
                {
                    RepeatMode.Off => RepeatMode.RepeatAll,
                    RepeatMode.RepeatAll => RepeatMode.RepeatOne,
                    RepeatMode.RepeatOne => RepeatMode.Off,
                    _ => _networkAudioManager.Repeat
                };

                // The network branch does not redraw the icon here. It changes when
                // OnRepeatModeChanged fires.
                network.Repeat = mode;
            }
            else if (HasLocalPlayer)
            {
                var player = _playlistDataStorage.MusicPlayer;
                RepeatMode mode = _playlistDataStorage.MusicPlayer.RepeatMode switch
                {
                    RepeatMode.Off => RepeatMode.RepeatAll,
                    RepeatMode.RepeatAll => RepeatMode.RepeatOne,
                    RepeatMode.RepeatOne => RepeatMode.Off,
                    _ => _playlistDataStorage.MusicPlayer.RepeatMode
                };

                player.RepeatMode = mode;
                // The local player raises no event this panel handles, so the icon is redrawn
                // directly.
                RepeatIconHandle();
            }
        }

        /// <summary>
        /// Network event. The mode value is ignored, and the icon is re-read from the players.
        /// </summary>
        void OnRepeatModeChanged(int modeVal)
        {
            RepeatIconHandle();
        }

        /// <summary>
        /// Uses SetIsOnWithoutNotify so that reflecting a replicated change does not call
        /// OnShuffleSong and send it back.
        /// </summary>
        void OnShuffleChanged(bool isShuffle)
        {
            if (btnShuffle != null)
            {
                btnShuffle.SetIsOnWithoutNotify(isShuffle);
            }
        }

        /// <summary>
        /// Sets the repeat icon from the local player first, then from the network manager. When
        /// both exist, the network's mode is what stays on screen.
        /// </summary>
        void RepeatIconHandle()
        {
            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                switch (_playlistDataStorage.MusicPlayer.RepeatMode)
                {
                    case RepeatMode.Off:
                        imageRepeat.sprite = stateOffSprite;
                        break;
                    case RepeatMode.RepeatAll:
                        imageRepeat.sprite = stateRepeatAllSprite;
                        break;
                    case RepeatMode.RepeatOne:
                        imageRepeat.sprite = stateRepeatOneSprite;
                        break;
                }
            }

            // Checks only that the manager exists, not that its object is valid, so its Repeat is
            // read even when UseNetwork would be false.
            if (_networkAudioManager != null)
            {
                switch (_networkAudioManager.Repeat)
                {
                    case RepeatMode.Off:
                        imageRepeat.sprite = stateOffSprite;
                        break;
                    case RepeatMode.RepeatAll:
                        imageRepeat.sprite = stateRepeatAllSprite;
                        break;
                    case RepeatMode.RepeatOne:
                        imageRepeat.sprite = stateRepeatOneSprite;
                        break;
                }
            }
        }

        /// <summary>
        /// Same precedence as RepeatIconHandle: the local player is applied first, then the network
        /// manager overrides both the shuffle toggle and the repeat icon.
        /// </summary>
        private void SyncRepeatShuffleUI()
        {
            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                if (btnShuffle != null)
                {
                    btnShuffle.SetIsOnWithoutNotify(_playlistDataStorage.MusicPlayer.IsShuffle);
                }
                RepeatIconHandle();
            }
            if (_networkAudioManager != null)
            {
                if (btnShuffle != null)
                {
                    btnShuffle.SetIsOnWithoutNotify(_networkAudioManager.Shuffle);
                }
                RepeatIconHandle();
            }
        }

        /// <summary>
        /// Public retry for a song. It resets that song's status in both storages and on its list
        /// item to Pending, then requests playback again through the same network-first route.
        /// </summary>
        public void RetrySong(string songId)
        {
            if (string.IsNullOrEmpty(songId)) return;
            Debug.Log($"[UINetworkAudioController] Retrying failed song: {songId}");

            // Reset statuses in storages
            if (_playlistDataStorage != null)
            {
                if (_playlistDataStorage.Downloader != null)
                {
                    _playlistDataStorage.Downloader.ResetSongStatus(songId);
                }
                if (_playlistDataStorage.PlaylistTimelineStorage != null)
                {
                    _playlistDataStorage.PlaylistTimelineStorage.ResetSongStatus(songId);
                }
            }

            // Reset UI status
            if (_dicTrackItemsBySongId.TryGetValue(songId, out var controller))
            {
                // Both statuses go back to Pending so the item no longer counts as Failed for the
                // playable-song checks and the N/A display.
                controller.MusicDownloadStatus = DownloadStatus.Pending;
                controller.TimelineDownloadStatus = DownloadStatus.Pending;
                controller.UpdateLoadingState();
            }

            // Request playback again
            _currentPlayingSongId = songId;
            // The cached id is updated just before this, so UI lookups follow the retried song
            // even before a player reports it.
            if (UseNetwork)
            {
                _networkAudioManager.PlaySong(songId);
            }
            else if (HasLocalPlayer)
            {
                _playlistDataStorage.MusicPlayer.PlaySong(songId);
            }
        }

        /// <summary>
        /// Handles the play/pause toggle. When it turns on, a target song is chosen, a failed
        /// target is retried, and the network either starts that song or resumes it; the local
        /// player resumes. When it turns off, the player in control pauses and the progress loop
        /// stops.
        /// </summary>
        void OnTogglePlayValueChanged(bool isPlaying)
        {
            if (isPlaying)
            {
                // Target order: the network's current song, then the cached id, then the next
                // playable song.
                string toggleTargetId = (UseNetwork && _networkAudioManager != null && !string.IsNullOrEmpty(_networkAudioManager.CurrentSongId.ToString()))
                    ? _networkAudioManager.CurrentSongId.ToString()
                    : _currentPlayingSongId;

                if (string.IsNullOrEmpty(toggleTargetId))
                {
                    toggleTargetId = GetNextValidSongId();
                }

                // A target whose download failed is retried instead of played, and the method
                // returns early. The icons and progress loop are not updated on this path.
                if (!string.IsNullOrEmpty(toggleTargetId) && _dicTrackItemsBySongId.TryGetValue(toggleTargetId, out var failedController) && failedController.MusicDownloadStatus == DownloadStatus.Failed)
                {
                    Debug.LogWarning($"[UINetworkAudioController] Retrying failed song '{toggleTargetId}'.");
                    RetrySong(toggleTargetId);
                    return;
                }

                _goPlay.SetActive(false);
                _goPause.SetActive(true);

                // A network with no current song is told to start the target by RPC. A network
                // that already has a song is asked to resume it. The local branch always resumes
                // and does not use the target.
                if (UseNetwork)
                {
                    if (string.IsNullOrEmpty(_networkAudioManager.CurrentSongId.ToString()))
                    {
                        _currentPlayingSongId = toggleTargetId;
                        _networkAudioManager.RPC_PlayCurrentSong(toggleTargetId);
                    }
                    else
                    {
                        _networkAudioManager.ResumeCurrentSong();
                    }
                }
                else if (HasLocalPlayer)
                {
                    _playlistDataStorage.MusicPlayer.ResumeCurrentPlayback();
                }

                // The loop started below keeps updating while _tgPlay stays on.
                if (_progressCoroutine != null)
                {
                    StopCoroutine(_progressCoroutine);
                }
                _progressCoroutine = StartCoroutine(UpdateSongProgress());
            }
            else
            {
                _goPlay.SetActive(true);
                _goPause.SetActive(false);

                // Only the player in control is paused.
                if (UseNetwork)
                {
                    _networkAudioManager.PauseCurrentSong();
                }
                else if (HasLocalPlayer)
                {
                    _playlistDataStorage.MusicPlayer.PauseCurrentPlayback();
                }

                if (_progressCoroutine != null)
                {
                    StopCoroutine(_progressCoroutine);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list: it destroys the old items, creates one item per song across all
        /// playlists, copies each song's download state from the storages, signals
        /// _loadAllAudioTask, and then shows a default song. With null playlists it only clears the
        /// list, signals, and tries the current song.
        /// </summary>
        void LoadTracks(List<WorldPlayListData> playlists)
        {
            // Entries already destroyed elsewhere compare equal to null through Unity's overloaded
            // equality and are skipped.
            foreach (var item in _dicTrackItemsBySongId.Values)
            {
                if (item != null)
                    Destroy(item.gameObject);
            }
            _dicTrackItemsBySongId.Clear();

            if (playlists != null)
            {
                // A running index over all playlists: if the first playlist has 3 songs, the
                // second playlist's first song gets index 3.
                int trackIndex = 0;
                foreach (var playlist in playlists)
                {
                    if (playlist.songs == null) continue;

                    foreach (var song in playlist.songs)
                    {
                        var itemController = Instantiate(_uiTracksItemControllerPrefab, _scrollContentParent);
                        // The foreach variable is a fresh copy for each iteration, so each item's
                        // callback passes its own song id.
                        itemController.SetData(trackIndex, song, playlist, _toggleGroup,
                        onValueChanged: (isSelected) =>
                        {
                            OnPlayTrackSelected(isSelected, song.id);
                        });

                        // Register track in dictionary
                        if (_dicTrackItemsBySongId.ContainsKey(song.id))
                        {
                            Debug.LogWarning($"[UINetworkAudioController] Duplicate song ID detected: {song.id}");
                        }
                        // If an id appears twice, the later item replaces the earlier one in
                        // lookups.
                        _dicTrackItemsBySongId[song.id] = itemController;

                        // Track initial status from storages
                        if (_playlistDataStorage != null && _playlistDataStorage.Downloader != null && _playlistDataStorage.PlaylistTimelineStorage != null)
                        {
                            // Initial state is copied only when the downloader and the timeline
                            // storage both exist. A success status forces progress to 1, whatever
                            // the stored progress says.
                            itemController.MusicDownloadStatus = _playlistDataStorage.Downloader.GetStatusForSong(song.id);
                            itemController.TimelineDownloadStatus = _playlistDataStorage.PlaylistTimelineStorage.GetStatusForSong(song.id);
                            itemController.MusicDownloadProgress = itemController.MusicDownloadStatus == DownloadStatus.Success ? 1f : _playlistDataStorage.Downloader.GetProgressForSong(song.id);
                            itemController.TimelineDownloadProgress = itemController.TimelineDownloadStatus == DownloadStatus.Success ? 1f : _playlistDataStorage.PlaylistTimelineStorage.GetProgressForSong(song.id);
                        }

                        itemController.UpdateLoadingState();

                        trackIndex++;
                    }
                }
            }

            // Set before the default song is chosen, so waiters resume once the items exist.
            // TrySetResult does nothing on a source that is already completed or cancelled.
            _loadAllAudioTask.TrySetResult(true);

            // Default song order: the network's current song, then the local player's current
            // song, then the cached id. It is used only if that song has a list item; otherwise
            // the first song of the first playlist is used.
            string defaultSongId = null;

            if (_networkAudioManager != null)
            {
                string currentId = _networkAudioManager.CurrentSongId.ToString();

                if (!string.IsNullOrEmpty(currentId))
                {
                    defaultSongId = currentId;
                }
            }
            
            if (string.IsNullOrEmpty(defaultSongId))
            {
                if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null && !string.IsNullOrEmpty(_playlistDataStorage.MusicPlayer.CurrentSongId))
                {
                    defaultSongId = _playlistDataStorage.MusicPlayer.CurrentSongId;
                }
                else if (!string.IsNullOrEmpty(_currentPlayingSongId))
                {
                    defaultSongId = _currentPlayingSongId;
                }
            }

            if (!string.IsNullOrEmpty(defaultSongId) && _dicTrackItemsBySongId.ContainsKey(defaultSongId))
            {
                InitializeDefaultSong(defaultSongId);
            }
            else if (playlists != null && playlists.Count > 0)
            {
                // Only the first playlist is checked. If it has no songs, no default is shown.
                var firstPlaylist = playlists[0];

                if (firstPlaylist.songs != null && firstPlaylist.songs.Count > 0)
                {
                    InitializeDefaultSong(firstPlaylist.songs[0].id);
                }
            }
        }

        /// <summary>
        /// Prepares a song as selected but not playing: it tells the local player the default,
        /// selects the list item silently, shows the paused state, the labels and the length, and
        /// resets the progress to zero.
        /// </summary>
        void InitializeDefaultSong(string songId)
        {
            // Cached before the lookup, so the id is remembered even if no item exists and the
            // method returns.
            _currentPlayingSongId = songId;

            if (!_dicTrackItemsBySongId.TryGetValue(songId, out var itemController))
            {
                return;
            }

            var songData = itemController.SongData;
            var playlistData = itemController.PlaylistData;

            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                _playlistDataStorage.MusicPlayer.SetDefaultSong(songData.id);
            }

            // Prevent double playback when SelectTrack triggers OnPlayTrackSelected
            _isSyncingSelection = true;
            // SelectTrack runs inside the guard, and try/finally clears the flag even if
            // SelectTrack throws.
            try
            {
                itemController.SelectTrack();
            }
            finally
            {
                _isSyncingSelection = false;
            }

            _tgPlay.SetIsOnWithoutNotify(false);
            _goPlay.SetActive(true);
            _goPause.SetActive(false);

            _tmpSongName.SetText(songData.name);
            _tmpArtistName.SetText(playlistData.name);

            // Initialize Time
            float totalSeconds = songData.Duration;

            // Duration is in seconds: 185 gives 3 minutes and 185 % 60 = 5 seconds, shown as
            // "3:05". A zero or negative duration shows "00:00".
            if (totalSeconds > 0)
            {
                int totalMinutes = Mathf.FloorToInt(totalSeconds / 60f);
                int remainingSeconds = Mathf.FloorToInt(totalSeconds % 60f);

                _tmpTimeElapsed.SetText("0:00");
                _tmpTimeLength.SetText($"{totalMinutes}:{remainingSeconds:00}");
            }
            else
            {
                _tmpTimeElapsed.SetText("0:00");
                _tmpTimeLength.SetText("00:00");
            }

            // The slider and gradient are reset without the slider's change notification.
            _sliderCurrentTrack.SetValueWithoutNotify(0f);
            loadingBarGradient.UpdateGradiant(0f);
        }

        /// <summary>
        /// Central selection handler. Clicks on list items arrive with isToggled true and start
        /// playback. Player events arrive with isToggled false and only mirror the selection and
        /// load the timeline. Both paths then show the playing state, or N/A for a failed download.
        /// </summary>
        void OnPlayTrackSelected(bool isSelected, string songId, bool isToggled = true)
        {
            // Returns during programmatic SelectTrack calls, so mirroring a selection cannot
            // recurse into playback.
            if (_isSyncingSelection) return;
            // The toggle group also fires false for the item losing selection. Only the newly
            // selected item is handled.
            if (!isSelected) return;

            if (!_dicTrackItemsBySongId.TryGetValue(songId, out var itemController)) return;

            _currentPlayingSongId = songId;

            var songData = itemController.SongData;
            var playlistData = itemController.PlaylistData;

            // User click: a failed download is retried instead of played, and the network is used
            // first, then the local player.
            if (isToggled)
            {
                if (itemController.MusicDownloadStatus == DownloadStatus.Failed)
                {
                    Debug.LogWarning($"[UINetworkAudioController] Retrying failed song on track selection: {songId}");
                    RetrySong(songId);
                    return;
                }

                if (UseNetwork)
                {
                    _networkAudioManager.PlaySong(songData.id);
                }
                else if (HasLocalPlayer)
                {
                    _playlistDataStorage.MusicPlayer.PlaySong(songData.id);
                }
            }
            else
            {
                // Player event: the list item is selected under the guard so its callback cannot
                // issue another PlaySong. The timeline then loads from time 0 without being
                // awaited.
                _isSyncingSelection = true;
                try
                {
                    itemController.SelectTrack();
                }
                finally
                {
                    _isSyncingSelection = false;
                }

                LoadTimelineData(playlistData.playlist_id, songData.id);
            }

            // The N/A state is shown for a failed download even after a play request. The slider
            // is reset only when it is not being dragged.
            if (itemController.MusicDownloadStatus == DownloadStatus.Failed)
            {
                _tgPlay.SetIsOnWithoutNotify(false);
                _goPlay.SetActive(true);
                _goPause.SetActive(false);
                _tmpTimeElapsed.SetText("0:00");
                _tmpTimeLength.SetText("N/A");
                if (!_isDraggingSlider)
                {
                    _sliderCurrentTrack.SetValueWithoutNotify(0f);
                    loadingBarGradient?.UpdateGradiant(0f);
                }
                _tmpSongName.SetText(songData?.name ?? string.Empty);
                _tmpArtistName.SetText(playlistData?.name ?? string.Empty);
                return;
            }

            // The toggle is set without notification so OnTogglePlayValueChanged does not run
            // again.
            _tgPlay.SetIsOnWithoutNotify(true);
            // Restart progress coroutine
            if (_progressCoroutine != null) { StopCoroutine(_progressCoroutine); }
            _progressCoroutine = StartCoroutine(UpdateSongProgress());

            // Update UI
            _goPlay.SetActive(false);
            _goPause.SetActive(true);
            _tmpSongName.SetText(songData.name);
            _tmpArtistName.SetText(playlistData.name);

            // The length text comes from the local player first and is overwritten by the network
            // manager when it exists.
            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                tmpSongTime.SetText(_playlistDataStorage.MusicPlayer.GetSongElapsedTimeAndLength().Item2);
            }

            if (_networkAudioManager != null)
            {
                tmpSongTime.SetText(_networkAudioManager.GetSongElapsedTimeAndLength().Item2);
            }
        }

        /// <summary>
        /// Refreshes the time labels, slider and gradient. A failed current song shows 0:00 and
        /// N/A. Otherwise networked time is used when available, and the local player's
        /// preformatted strings and played percent are the fallback.
        /// </summary>
        void UpdateProgressUI()
        {
            // The active song follows the same precedence as the controls: the network's current
            // id when it is in control, the cached id otherwise.
            string activeSongId = UseNetwork && _networkAudioManager != null ? _networkAudioManager.CurrentSongId.ToString() : _currentPlayingSongId;
            if (!string.IsNullOrEmpty(activeSongId) && _dicTrackItemsBySongId.TryGetValue(activeSongId, out var controller) && controller.MusicDownloadStatus == DownloadStatus.Failed)
            {
                _tmpTimeElapsed.SetText("0:00");
                _tmpTimeLength.SetText("N/A");
                if (!_isDraggingSlider)
                {
                    _sliderCurrentTrack.SetValueWithoutNotify(0f);
                    loadingBarGradient?.UpdateGradiant(0f);
                }
                return;
            }

            bool updatedFromNetwork = false;

            // The network supplies seconds. hasData false leaves updatedFromNetwork unset, so the
            // local player still fills the labels.
            if (_networkAudioManager != null && _networkAudioManager.Object != null && _networkAudioManager.Object.IsValid)
            {
                var (hasData, elapsedSeconds, durationSeconds) = _networkAudioManager.GetCurrentTimeAndLength();
                if (hasData)
                {
                    // Seconds are split into minutes and zero-padded seconds: 125.7 s gives 2 and
                    // 5, shown as "2:05".
                    int elapsedMin = Mathf.FloorToInt(elapsedSeconds / 60f);
                    int elapsedSec = Mathf.FloorToInt(elapsedSeconds % 60f);
                    int totalMin = Mathf.FloorToInt(durationSeconds / 60f);
                    int totalSec = Mathf.FloorToInt(durationSeconds % 60f);

                    _tmpTimeElapsed.SetText($"{elapsedMin}:{elapsedSec:00}");
                    _tmpTimeLength.SetText($"{totalMin}:{totalSec:00}");

                    if (!_isDraggingSlider)
                    {
                        // A zero duration gives ratio 0 instead of dividing by zero. The ratio is
                        // clamped so elapsed time past the end shows as 1.
                        float ratio = durationSeconds > 0 ? Mathf.Clamp01(elapsedSeconds / durationSeconds) : 0f;
                        _sliderCurrentTrack.SetValueWithoutNotify(ratio);
                        loadingBarGradient.UpdateGradiant(ratio);
                    }
                    updatedFromNetwork = true;
                }
            }

            // Local fallback. The player returns already formatted strings, so no arithmetic is
            // done here.
            if (!updatedFromNetwork && _playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                var (secondPlayString, totalPlayString) = _playlistDataStorage.MusicPlayer.GetSongElapsedTimeAndLength();

                _tmpTimeElapsed.SetText(secondPlayString);
                _tmpTimeLength.SetText(totalPlayString);

                if (!_isDraggingSlider)
                {
                    // The percent goes to the slider and gradient as it is, without clamping.
                    float percentTrack = _playlistDataStorage.MusicPlayer.GetSongPlayedPercent();
                    _sliderCurrentTrack.SetValueWithoutNotify(percentTrack);
                    // LoadingBarGradient loading
                    loadingBarGradient.UpdateGradiant(percentTrack);
                }
            }
        }

        /// <summary>
        /// Refreshes every frame whatever the toggle state, so paused or remote changes still reach
        /// the labels.
        /// </summary>
        void Update()
        {
            UpdateProgressUI();
        }

        /// <summary>
        /// Progress loop tied to the play toggle. It refreshes once per frame at the end of the
        /// frame and ends by itself when _tgPlay turns off, even if nothing stops it.
        /// </summary>
        IEnumerator UpdateSongProgress()
        {
            WaitForEndOfFrame waitEndOfFrame = new WaitForEndOfFrame();

            // Reads the toggle each frame, so setting it off, even without notification, ends the
            // loop on its next check.
            while (_tgPlay.isOn)
            {
                UpdateProgressUI();

                yield return waitEndOfFrame;
            }
        }

        /// <summary>
        /// Moves the subscriptions from the previously cached player, downloader and timeline
        /// storage to the ones the storage holds now, and caches the new ones for later removal.
        /// </summary>
        private void SubscribeToPlaylistEvents()
        {
            // With no storage injected, nothing is subscribed and the cached instances keep their
            // old handlers.
            if (_playlistDataStorage == null) return;

            // Clean up old instances
            if (_currentMusicPlayer != null)
            {
                _currentMusicPlayer.OnSongPlayed -= OnWorldSongPlayed;
                _currentMusicPlayer.OnSongStopped -= OnWorldSongStopped;
            }
            if (_currentDownloader != null)
            {
                _currentDownloader.OnDownloadStatusChanged -= OnMusicDownloadStatusChanged;
            }
            if (_currentTimelineStorage != null)
            {
                _currentTimelineStorage.OnDownloadStatusChanged -= OnTimelineDownloadStatusChanged;
            }

            // Cache instances from current scene
            _currentMusicPlayer = _playlistDataStorage.MusicPlayer;
            // The downloader and the timeline storage both raise DownloadRequest events, and each
            // goes to its own handler so the music and timeline states stay apart on the list
            // item.
            _currentDownloader = _playlistDataStorage.Downloader;
            _currentTimelineStorage = _playlistDataStorage.PlaylistTimelineStorage;

            // Subscribe to new instances
            if (_currentMusicPlayer != null)
            {
                _currentMusicPlayer.OnSongPlayed += OnWorldSongPlayed;
                _currentMusicPlayer.OnSongStopped += OnWorldSongStopped;
            }
            // This method runs on every playlist load, so the static failure handler is removed
            // before it is added again, keeping a single copy subscribed until OnDisable.
            WorldMusicPlayer.OnSongPlaybackFailed -= OnSongPlaybackFailedHandler;
            WorldMusicPlayer.OnSongPlaybackFailed += OnSongPlaybackFailedHandler;

            if (_currentDownloader != null)
            {
                _currentDownloader.OnDownloadStatusChanged += OnMusicDownloadStatusChanged;
            }

            if (_currentTimelineStorage != null)
            {
                _currentTimelineStorage.OnDownloadStatusChanged += OnTimelineDownloadStatusChanged;
            }
        }

        private void UnsubscribeFromPlaylistEvents()
        {
            WorldMusicPlayer.OnSongPlaybackFailed -= OnSongPlaybackFailedHandler;

            if (_currentMusicPlayer != null)
            {
                _currentMusicPlayer.OnSongPlayed -= OnWorldSongPlayed;
                _currentMusicPlayer.OnSongStopped -= OnWorldSongStopped;
                _currentMusicPlayer = null;
            }

            if (_currentDownloader != null)
            {
                _currentDownloader.OnDownloadStatusChanged -= OnMusicDownloadStatusChanged;
                _currentDownloader = null;
            }

            if (_currentTimelineStorage != null)
            {
                _currentTimelineStorage.OnDownloadStatusChanged -= OnTimelineDownloadStatusChanged;
                _currentTimelineStorage = null;
            }
        }

        /// <summary>
        /// Static failure event, so it arrives for any song. It acts only when the id matches the
        /// cached id or the network's current song, compared without regard to case. It then shows
        /// the paused state and stops the progress loop.
        /// </summary>
        private void OnSongPlaybackFailedHandler(string songId)
        {
            if (string.Equals(_currentPlayingSongId, songId, StringComparison.OrdinalIgnoreCase) ||
                (UseNetwork && _networkAudioManager != null && string.Equals(_networkAudioManager.CurrentSongId.ToString(), songId, StringComparison.OrdinalIgnoreCase)))
            {
                Debug.LogWarning($"[UINetworkAudioController] Song {songId} playback failed. Stopping UI timer and pausing toggle.");
                
                if (_tgPlay != null) _tgPlay.SetIsOnWithoutNotify(false);
                if (_goPlay != null) _goPlay.SetActive(true);
                if (_goPause != null) _goPause.SetActive(false);
                if (_progressCoroutine != null)
                {
                    StopCoroutine(_progressCoroutine);
                    _progressCoroutine = null;
                }
            }
        }

        /// <summary>
        /// Downloader event. Requests with no song id are ignored, and unknown songs are skipped in
        /// UpdateMusicDownloadState.
        /// </summary>
        private void OnMusicDownloadStatusChanged(DownloadRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.SongId)) return;
            UpdateMusicDownloadState(request.SongId, request.Status, request.Progress);
        }

        private void OnTimelineDownloadStatusChanged(DownloadRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.SongId)) return;
            UpdateTimelineDownloadState(request.SongId, request.Status, request.Progress);
        }

        /// <summary>
        /// Applies a music download update to the matching list item. Songs not in the list are
        /// ignored.
        /// </summary>
        private void UpdateMusicDownloadState(string songId, DownloadStatus status, float progress)
        {
            if (_dicTrackItemsBySongId.TryGetValue(songId, out var itemController))
            {
                itemController.MusicDownloadStatus = status;
                // Success forces progress to 1 so the item shows as complete whatever the reported
                // progress.
                itemController.MusicDownloadProgress = (status == DownloadStatus.Success) ? 1f : progress;
                itemController.UpdateLoadingState();
            }
        }

        /// <summary>
        /// Same as UpdateMusicDownloadState, but for the timeline fields.
        /// </summary>
        private void UpdateTimelineDownloadState(string songId, DownloadStatus status, float progress)
        {
            if (_dicTrackItemsBySongId.TryGetValue(songId, out var itemController))
            {
                itemController.TimelineDownloadStatus = status;
                itemController.TimelineDownloadProgress = (status == DownloadStatus.Success) ? 1f : progress;
                itemController.UpdateLoadingState();
            }
        }

        /// <summary>
        /// Asks the timeline storage for the song's file path, then broadcasts the path and the
        /// start time in seconds through the static storage event. It does nothing when there is no
        /// timeline storage.
        /// </summary>
        async Task LoadTimelineData(string playlistId, string songId, float time = 0f)
        {
            if (_playlistDataStorage != null && _playlistDataStorage.PlaylistTimelineStorage != null)
            {
                // The await means the broadcast happens later, after SelectSong completes.
                var filePath = await _playlistDataStorage.PlaylistTimelineStorage.SelectSong(playlistId, songId);
                PlaylistDataStorage.OnTimelineDataLoaded?.Invoke(filePath, time);
            }
        }

        /// <summary>
        /// Mirrors the networked state on enable: shuffle and repeat, the current song's selection
        /// and labels, and play or pause with the matching progress handling. It runs only when the
        /// manager's object is valid, and with no networked song it shows the first song of the
        /// first playlist.
        /// </summary>
        void SyncCurrentStateFromNetwork()
        {
            if (_networkAudioManager == null || _networkAudioManager.Object == null || !_networkAudioManager.Object.IsValid) return;

            Debug.Log($"[UINetworkAudioController] SyncCurrentStateFromNetwork starting...");

            SyncRepeatShuffleUI();

            string netSongId = _networkAudioManager.CurrentSongId.ToString();
            bool netIsPlaying = _networkAudioManager.IsPlaying;

            Debug.Log($"[UINetworkAudioController] Sync state from net: SongId={netSongId}, IsPlaying={netIsPlaying}");

            // A networked song becomes the cached id even when it has no list item. The labels are
            // set only when an item exists.
            if (!string.IsNullOrEmpty(netSongId))
            {
                _currentPlayingSongId = netSongId;
                if (_dicTrackItemsBySongId.TryGetValue(netSongId, out var item))
                {
                    // The selection is mirrored under the guard so OnPlayTrackSelected does not
                    // send a play request back to the network.
                    _isSyncingSelection = true;
                    try
                    {
                        item.SelectTrack();
                    }
                    finally
                    {
                        _isSyncingSelection = false;
                    }
                    _tmpSongName.SetText(item.SongData.name);
                    _tmpArtistName.SetText(item.PlaylistData.name);

                    // 185 s of duration shows as "3:05" in both length labels. A zero duration
                    // leaves the labels unchanged.
                    if (item.SongData.Duration > 0f)
                    {
                        float totalSeconds = item.SongData.Duration;
                        int totalMinutes = Mathf.FloorToInt(totalSeconds / 60f);
                        int remainingSeconds = Mathf.FloorToInt(totalSeconds % 60f);
                        _tmpTimeLength.SetText($"{totalMinutes}:{remainingSeconds:00}");
                        tmpSongTime.SetText($"{totalMinutes}:{remainingSeconds:00}");
                    }
                }

                // The toggle is set without notification. A playing song starts the progress loop,
                // and a paused one gets a single refresh.
                _tgPlay.SetIsOnWithoutNotify(netIsPlaying);
                _goPlay.SetActive(!netIsPlaying);
                _goPause.SetActive(netIsPlaying);

                if (netIsPlaying)
                {
                    if (_progressCoroutine != null) StopCoroutine(_progressCoroutine);
                    _progressCoroutine = StartCoroutine(UpdateSongProgress());
                }
                else
                {
                    if (_progressCoroutine != null) StopCoroutine(_progressCoroutine);
                    UpdateProgressUI();
                }
            }
            else
            {
                // With no networked song, the first song of the stored playlist is used.
                if (_playlistDataStorage != null && _playlistDataStorage.WorldPlayList != null && _playlistDataStorage.WorldPlayList.Count > 0)
                {
                    var firstPlaylist = _playlistDataStorage.WorldPlayList[0];
                    if (firstPlaylist.songs != null && firstPlaylist.songs.Count > 0)
                    {
                        InitializeDefaultSong(firstPlaylist.songs[0].id);
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the end of the frame so newly created items have been laid out, then scrolls
        /// to the item for the cached song id. It does nothing if no song is selected or the song
        /// has no item.
        /// </summary>
        private IEnumerator ScrollToSelectedTrackCoroutine()
        {
            yield return new WaitForEndOfFrame();

            if (string.IsNullOrEmpty(_currentPlayingSongId)) yield break;

            if (_dicTrackItemsBySongId.TryGetValue(_currentPlayingSongId, out var itemController) && itemController != null)
            {
                ScrollToSelected((RectTransform)itemController.transform);
            }
        }

        /// <summary>
        /// Scrolls vertically so the target item sits near the middle of the viewport. Content no
        /// taller than the viewport is not scrolled.
        /// </summary>
        private void ScrollToSelected(RectTransform target)
        {
            if (_scrollRect == null || target == null) return;

            // Brings layout up to date before any rect sizes or positions are read.
            Canvas.ForceUpdateCanvases();

            // The ScrollRect's own transform is used when no viewport is assigned.
            RectTransform viewport = _scrollRect.viewport != null ? _scrollRect.viewport : (RectTransform)_scrollRect.transform;
            RectTransform content = _scrollRect.content;

            if (content == null || viewport == null) return;

            // Example: content 1000 tall, viewport 400, so 600 can be scrolled.
            float contentHeight = content.rect.height;
            float viewportHeight = viewport.rect.height;
            float scrollableHeight = contentHeight - viewportHeight;

            if (scrollableHeight > 0f)
            {
                // Distance from the content's top to the target, less half the viewport. With the
                // pivot at the top (y = 1) and target y = -500: 0 + 500 - 200 = 300.
                float targetY = (contentHeight * (1f - content.pivot.y)) - target.localPosition.y - (viewportHeight / 2f);
                // Normalized position 1 is the top. 1 - 300/600 = 0.5, and Clamp01 keeps targets
                // near either end within range.
                float newNormalizedPos = 1f - (targetY / scrollableHeight);
                _scrollRect.verticalNormalizedPosition = Mathf.Clamp01(newNormalizedPos);
            }
        }
    }
}
