/*
 * Drives the world playlist scroller. It combines the songs of every stored world playlist into
 * one list and highlights the row that `NetworkAudioManager` reports as current. While playback
 * runs, it refreshes that row's time every 0.2 s. `OnEnable` subscribes to the static song events,
 * builds the list, reloads the scroller and centres it on the current track. It also opens a
 * `WorldDetailWindow` for the current world, or for the user's home. `_lastPlayingSongId` is
 * shared by the progress loop and the event handlers, so whichever runs first after a track change
 * clears the old row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex.Core.Ioc;
using Elrenex.Shared.DataStorage;
using RENLELOR.Features.MainMenu;
using EnhancedUI.EnhancedScroller;
using Elrenex.Shared.Datas;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu.Avatars;
using TMPro;
using Elrenex.Service.Worlds;
using TORREBEX.UI.Features.Common;
using Unity.Mathematics;
using UnityEngine; using UnityWeld.Binding;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.WorldPlayListPanel
{
	[Injectable(Scope.CLIENT_ROOT)]
	public class WorldPlayListPanelController : MonoBehaviour, IEnhancedScrollerDelegate
	{
		[SerializeField] private EnhancedScroller _scrollerCategories = default;
		[SerializeField] private EnhancedScrollerCellView _categoriesCellViewPrefab = default;
		/// <summary>
		/// Every row gets this height through `GetCellViewSize`.
		/// </summary>
		private float  _cellViewSize = 82f;

		[Inject] private PlaylistDataStorage _playlistDataStorage;
		[Inject] private ClientDataStorage _clientDataStorage;
		[Inject] private WorldServiceClient _worldServiceClient;
		[Inject] private ScreenManager _screenManager;
		[Inject] private WindowManager _windowManager;

		/// <summary>
		/// Its indices are the scroller's data indices. It is null until the first `OnEnable` gets
		/// past the scroller check.
		/// </summary>
		private List<SongData> _worldPlayListDatas;
		private NetworkAudioManager _networkAudioManager;
		private Coroutine _progressCoroutine;
		private Coroutine _scrollCoroutine;
		/// <summary>
		/// The song id most recently highlighted. A mismatch with the current id means the old row
		/// must be cleared.
		/// </summary>
		private string _lastPlayingSongId = string.Empty;
		/// <summary>
		/// Reused by `GetUserHomeWorldDataAsync` once a lookup has returned a non-null world.
		/// </summary>
		private WorldData _userHomeWorldData;
		/// <summary>
		/// Replaced on each `ShowWorldDetailWindow` call, so an earlier call still awaiting sees
		/// cancellation and stops.
		/// </summary>
		private CancellationTokenSource _worldDetailCts;
        private string _currentRequestWorldId;

		/// <summary>
		/// The events are static, so the matching removals in `OnDisable` are what stop a disabled
		/// or destroyed controller from still receiving them. `FindObjectOfType(true)` also finds
		/// an inactive manager.
		/// </summary>
		private void OnEnable()
		{
			// Find NetworkAudioManager in scene
			_networkAudioManager = FindObjectOfType<NetworkAudioManager>(true);
			
			// Subscribe to NetworkAudioManager events
			NetworkAudioManager.OnSongPlayed += OnNetworkSongPlayed;
			NetworkAudioManager.OnSongPaused += OnNetworkSongPaused;
			NetworkAudioManager.OnSongStopped += OnNetworkSongStopped;
			NetworkAudioManager.OnSongResumed += OnNetworkSongResumed;
			NetworkAudioManager.OnSongSeeked += OnNetworkSongSeeked;

			// Without a scroller, the events remain subscribed but no list is built and no window
			// is shown.
			if (_scrollerCategories == null)
				return;

			_scrollerCategories.Delegate = this;

			// This is `async void`, so it runs up to its first await and `OnEnable` continues
			// without waiting.
			ShowCurrentWorldDetail();
			
			// Flatten songs from all world playlists into a single list
			_worldPlayListDatas = new List<SongData>();
			// Playlists are concatenated in storage order. Playlists with 3 and 2 songs give data
			// indices 0–2 and then 3–4. Playlists whose `songs` is null are skipped.
			if (_playlistDataStorage.WorldPlayList != null)
			{
				foreach (var worldPlayListData in _playlistDataStorage.WorldPlayList)
				{
					if (worldPlayListData.songs != null)
					{
						_worldPlayListDatas.AddRange(worldPlayListData.songs);
					}
				}
			}

			// The list is built before either reload path, because `ReloadData` calls
			// `GetNumberOfCells`, which reads it.
			if (_scrollerCategories.Container != null)
			{
				_scrollerCategories.ReloadData();
				// Scroll to selected track after reload (NetworkAudioManager is already available in OnEnable)
				StartScrollToSelected();
			}
			else
			{
				// Wait a frame to ensure container is initialized
				StartCoroutine(DelayedReloadData());
			}
			
			// Start progress update if NetworkAudioManager is already playing
			if (_networkAudioManager != null && _networkAudioManager.IsPlaying)
			{
				// When nothing is playing, the loop is left to start on `OnSongPlayed` or
				// `OnSongResumed`.
				StartProgressUpdate();
			}
		}
		
		/// <summary>
		/// In the user home, the world is fetched or taken from the cache. Elsewhere it is read
		/// from `ClientDataStorage`. A null result shows no window.
		/// </summary>
		private async void ShowCurrentWorldDetail()
		{
			// Check if in user home - if so, always require API request
			if (_clientDataStorage.IsInUserHome)
			{
				// In user home, get userHomeId from PlayerProfile and use GetWorldByID
				var userHomeWorldData = await GetUserHomeWorldDataAsync();
				ShowWorldDetailWindow(userHomeWorldData, null);
				return;
			}

			// Not in user home, get from DataStorage
			var worldData = _clientDataStorage.GetCurrentWorld();

			ShowWorldDetailWindow(worldData, null);
		}
		
		/// <summary>
		/// Clears the stored current world on every call, including cached ones. It returns null
		/// when the profile has no `UserHomeId`. A null response is not cached, so the next call
		/// asks the service again.
		/// </summary>
		private async Task<WorldData> GetUserHomeWorldDataAsync()
		{
			// Marked as userHome
			_clientDataStorage.SetCurrentWorld(null);

			// If already called before, re-use cached data
			if (_userHomeWorldData != null)
			{
				return _userHomeWorldData;
			}

			var userHomeId = _clientDataStorage.PlayerProfile.UserHomeId;
			if (string.IsNullOrEmpty(userHomeId))
			{
				return null;
			}

			var result = await _worldServiceClient.GetWorldByID(userHomeId);
			_userHomeWorldData = result;
			return result;
		}

		/// <summary>
		/// Only the most recent call may finish. Each await is followed by a check of the token and
		/// of `this == null`, which Unity's overloaded equality makes true once the component is
		/// destroyed.
		/// </summary>
		private async void ShowWorldDetailWindow(WorldData worldData, string categoryType = null)
		{
			if (worldData == null) return;

			// Cancel previous request
			if (_worldDetailCts != null)
			{
				// The old source is cancelled before disposal, so a pending `Task.Delay` from the
				// earlier call throws `OperationCanceledException` and that call ends in the catch
				// below.
				_worldDetailCts.Cancel();
				_worldDetailCts.Dispose();
			}
			
			_worldDetailCts = new CancellationTokenSource();
			var token = _worldDetailCts.Token;
			var requestWorldId = worldData.WorldId;
			_currentRequestWorldId = requestWorldId;

			try {
				// Hide existing window if open
				await _windowManager.Hide<AvatarDetailWindow>();

                if (token.IsCancellationRequested || this == null) return;
					
				// Get screen with retries (max 3)
				MainMenuScreen mainMenuScreen = null;
				// The screen is looked up up to three times. A 100 ms delay follows each miss,
				// including the third, so at most about 300 ms is spent before giving up.
				for (int i = 0; i < 3; i++)
				{
					mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
					if (mainMenuScreen != null) break;
					
					Debug.LogWarning($"[WorldCategories] MainMenuScreen not found, retrying... ({i + 1}/3)");
					await Task.Delay(100, token);
				}

				if (token.IsCancellationRequested || this == null) return;

				if (mainMenuScreen == null)
				{
					Debug.LogError($"[WorldCategories] Transform main menu screen not found after retries");
					return;
				}

				// The window takes the right-window position and rotation and is parented under
				// the main menu screen.
				var config = new WindowConfigBuilder()
					.WithPosition(WindowConstConfig.RightWindowTrans)
					.WithRotation(WindowConstConfig.RightWindowRotation)
					.WithParent(mainMenuScreen.transform)
					.Build();

				// Show window with WorldDetailWindow
				var window = await _windowManager.Show<WorldDetailWindow>(config: config);

                if (token.IsCancellationRequested || this == null) return;

				if (window == null) return;

				// Get WorldDetailController from the window and set data
				var worldDetailController = window.GetComponent<WorldDetailController>();
				if (worldDetailController == null) return;
				
				worldDetailController.SetData(worldData);
			}
			catch (OperationCanceledException) { 
				// Ignore
			}
			catch (Exception e)
			{
				Debug.LogError($"[WorldCategories] Error showing world detail: {e.Message}");
			}
		}

		/// <summary>
		/// Reverses `OnEnable`: it unsubscribes the static events, stops both coroutines and
		/// detaches the scroller delegate.
		/// </summary>
		private void OnDisable()
		{
			// Unsubscribe from NetworkAudioManager events
			NetworkAudioManager.OnSongPlayed -= OnNetworkSongPlayed;
			NetworkAudioManager.OnSongPaused -= OnNetworkSongPaused;
			NetworkAudioManager.OnSongStopped -= OnNetworkSongStopped;
			NetworkAudioManager.OnSongResumed -= OnNetworkSongResumed;
			NetworkAudioManager.OnSongSeeked -= OnNetworkSongSeeked;
			
			// Stop progress update
			StopProgressUpdate();
			StopScrollToSelected();
			
			if (_scrollerCategories != null)
			{
				_scrollerCategories.Delegate = null;
			}
		}
		
		private void StartProgressUpdate()
		{
			// The guard keeps a second call from starting a duplicate loop.
			if (_progressCoroutine != null)
				return;
				
			_progressCoroutine = StartCoroutine(UpdateProgressLoop());
		}
		
		private void StopProgressUpdate()
		{
			if (_progressCoroutine != null)
			{
				StopCoroutine(_progressCoroutine);
				_progressCoroutine = null;
			}
		}
		
		/// <summary>
		/// Loops until stopped through `StopProgressUpdate`; nothing inside ends it.
		/// </summary>
		private IEnumerator UpdateProgressLoop()
		{
			var wait = new WaitForSeconds(0.2f); // Update every 0.2 seconds
			while (true)
			{
				UpdatePlayingProgress();
				yield return wait;
			}
		}
		
		/// <summary>
		/// Runs every tick. `CurrentSongId` is turned into a string and matched against
		/// `SongData.id`. Rows not returned as `UI_WorldPlayListItemCellView` by
		/// `GetCellViewAtDataIndex` are skipped.
		/// </summary>
		private void UpdatePlayingProgress()
		{
			if (_networkAudioManager == null || _scrollerCategories == null || _worldPlayListDatas == null)
				return;
				
			var currentSongId = _networkAudioManager.CurrentSongId.ToString();
			
			// Nếu đổi track, reset track cũ
			if (_lastPlayingSongId != currentSongId)
			{
				// For example, with last "7" and current "9", row "7" is unhighlighted and reset,
				// `_lastPlayingSongId` becomes "9", and row "9" is highlighted below.
				if (!string.IsNullOrEmpty(_lastPlayingSongId))
				{
					var oldIndex = _worldPlayListDatas.FindIndex(s => s.id == _lastPlayingSongId);
					if (oldIndex >= 0)
					{
						var oldCellView = _scrollerCategories.GetCellViewAtDataIndex(oldIndex) as UI_WorldPlayListItemCellView;
						if (oldCellView != null)
						{
							oldCellView.SelectTrackWithoutNotify(false);
							oldCellView.ResetTimeDisplay();
						}
					}
				}
				_lastPlayingSongId = currentSongId;
			}
			
			// An empty id means no track. The old row has already been cleared by this point.
			if (string.IsNullOrEmpty(currentSongId))
				return;
			
			var currentIndex = _worldPlayListDatas.FindIndex(s => s.id == currentSongId);
			if (currentIndex >= 0)
			{
				var cellView = _scrollerCategories.GetCellViewAtDataIndex(currentIndex) as UI_WorldPlayListItemCellView;
				if (cellView != null)
				{
					// Update selection state
					cellView.SelectTrackWithoutNotify(true);
					
					// Update time progress from NetworkAudioManager
					var (isPlaying, timeElapse, totalLength) = _networkAudioManager.GetCurrentTimeAndLength();
					// A paused track keeps the last time it showed.
					if (isPlaying)
					{
						cellView.UpdateTimeDisplay(timeElapse, totalLength);
					}
				}
			}
		}
		
		// NetworkAudioManager event handlers
		private void OnNetworkSongPlayed(TracksData trackData)
		{
			// Played and resumed events start the loop; paused and stopped events end it. A seek
			// only refreshes once, because the running loop covers the rest.
			UpdateCellsSelection();
			StartProgressUpdate();
		}
		
		private void OnNetworkSongPaused()
		{
			UpdateCellsSelection();
			StopProgressUpdate();
		}
		
		private void OnNetworkSongStopped()
		{
			UpdateCellsSelection();
			StopProgressUpdate();
		}
		
		private void OnNetworkSongResumed(string genreName)
		{
			UpdateCellsSelection();
			StartProgressUpdate();
		}
		
		private void OnNetworkSongSeeked(float percent)
		{
			UpdateCellsSelection();
		}
		
		/// <summary>
		/// Same steps as `UpdatePlayingProgress`, but a missing audio manager is treated as an
		/// empty id. The manager call below is therefore reached only when it exists.
		/// </summary>
		private void UpdateCellsSelection()
		{
			if (_scrollerCategories == null || _worldPlayListDatas == null)
				return;
				
			var currentSongId = _networkAudioManager != null ? _networkAudioManager.CurrentSongId.ToString() : string.Empty;
			
			// Reset track cũ nếu đổi track
			if (_lastPlayingSongId != currentSongId)
			{
				if (!string.IsNullOrEmpty(_lastPlayingSongId))
				{
					var oldIndex = _worldPlayListDatas.FindIndex(s => s.id == _lastPlayingSongId);
					if (oldIndex >= 0)
					{
						var oldCellView = _scrollerCategories.GetCellViewAtDataIndex(oldIndex) as UI_WorldPlayListItemCellView;
						if (oldCellView != null)
						{
							oldCellView.SelectTrackWithoutNotify(false);
							oldCellView.ResetTimeDisplay();
						}
					}
				}
				_lastPlayingSongId = currentSongId;
			}
			
			// Update selection state for current track
			if (!string.IsNullOrEmpty(currentSongId))
			{
				var currentIndex = _worldPlayListDatas.FindIndex(s => s.id == currentSongId);
				if (currentIndex >= 0)
				{
					var cellView = _scrollerCategories.GetCellViewAtDataIndex(currentIndex) as UI_WorldPlayListItemCellView;
					if (cellView != null)
					{
						cellView.SelectTrackWithoutNotify(true);
						
						// Update time progress from NetworkAudioManager
						var (isPlaying, timeElapse, totalLength) = _networkAudioManager.GetCurrentTimeAndLength();
						if (isPlaying)
						{
							cellView.UpdateTimeDisplay(timeElapse, totalLength);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Used when the scroller's `Container` was null during `OnEnable`, giving it one frame to
		/// be created.
		/// </summary>
		private IEnumerator DelayedReloadData()
		{
			yield return null; // Wait one frame
			if (_scrollerCategories != null)
			{
				_scrollerCategories.ReloadData();
				StartScrollToSelected();
			}
		}
		
		/// <summary>
		/// Restarting means only one pending scroll exists, even if reloads come in quick
		/// succession.
		/// </summary>
		private void StartScrollToSelected()
		{
			StopScrollToSelected();
			_scrollCoroutine = StartCoroutine(ScrollToSelectedTrackCoroutine());
		}
		
		private void StopScrollToSelected()
		{
			if (_scrollCoroutine != null)
			{
				StopCoroutine(_scrollCoroutine);
				_scrollCoroutine = null;
			}
		}
		
		/// <summary>
		/// Clears `_scrollCoroutine` on every exit path, so a later stop call does not target a
		/// finished coroutine.
		/// </summary>
		private IEnumerator ScrollToSelectedTrackCoroutine()
		{
			// Wait one frame to ensure ReloadData is complete
			yield return null;
			
			if (_scrollerCategories == null || _worldPlayListDatas == null || _worldPlayListDatas.Count == 0)
			{
				_scrollCoroutine = null;
				yield break;
			}
			
			// Get current playing track ID from NetworkAudioManager
			var currentSongId = _networkAudioManager != null ? _networkAudioManager.CurrentSongId.ToString() : string.Empty;
			
			if (string.IsNullOrEmpty(currentSongId))
			{
				_scrollCoroutine = null;
				yield break;
			}
			
			// Find index of current track by Id
			var currentIndex = _worldPlayListDatas.FindIndex(s => s.id == currentSongId);
			// A track not in this list leaves the scroll position unchanged.
			if (currentIndex >= 0)
			{
				// Jump to center the cell (0.5f = center) - no tween
				_scrollerCategories.JumpToDataIndex(currentIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0f);
			}
			
			_scrollCoroutine = null;
		}

		/// <summary>
		/// Called by the scroller during `ReloadData`, which only happens after
		/// `_worldPlayListDatas` has been built.
		/// </summary>
		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return _worldPlayListDatas.Count;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			return _cellViewSize;
		}

		/// <summary>
		/// Takes a recycled or new instance of the prefab and fills it for `dataIndex`. The playing
		/// track shows live time; every other row shows its duration. A current but paused track
		/// keeps the duration that `SetData` just wrote.
		/// </summary>
		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			var cellView = scroller.GetCellView(_categoriesCellViewPrefab) as UI_WorldPlayListItemCellView;
			// Renaming the reused object helps identify rows in the scene hierarchy.
			cellView.name = "Cell " + dataIndex;

			var songData = _worldPlayListDatas[dataIndex];
			
			cellView.SetData(songData, dataIndex);
			
			// Check if this is the currently playing track from NetworkAudioManager
			var currentSongId = _networkAudioManager != null ? _networkAudioManager.CurrentSongId.ToString() : string.Empty;
			var isCurrentTrack = songData.id == currentSongId;
			
			cellView.SelectTrackWithoutNotify(isCurrentTrack);
			
			// If this is the current track, update time progress from NetworkAudioManager
			if (isCurrentTrack && _networkAudioManager != null)
			{
				var (isPlaying, timeElapse, totalLength) = _networkAudioManager.GetCurrentTimeAndLength();
				if (isPlaying)
				{
					cellView.UpdateTimeDisplay(timeElapse, totalLength);
				}
			}
			else
			{
				cellView.ResetTimeDisplay();
			}

			return cellView;
		}
	}
}
