/*
 * Drives one row of a track list. SetData fills in the song name, playlist name, formatted
 * duration and a 1-based number, and ties the row's Toggle to a ToggleGroup and a selection
 * callback. Callers set separate status and progress for the music file and the timeline file,
 * then call UpdateLoadingState. That method combines them into one loading, progress and failed
 * state for SetLoadingState to display. While loading, the toggle is disabled, the name is grayed
 * and the duration is hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using System;

namespace Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync.UI
{
    public class UITracksItemController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI  _tmpSongName;
        [SerializeField] private TextMeshProUGUI  _tmpSongArtistName;
        [SerializeField] private TextMeshProUGUI  _tmpSongTime;
        [SerializeField] private TextMeshProUGUI  _tmpSongNumber;
        [SerializeField] private TextMeshProUGUI  _tmpLoadFailed;           // "Load Failed!" label
        [SerializeField] private GameObject       iconSelected;
        [SerializeField] private GameObject       _gobLoadingProgress;  // Sub-panel linked to the Slider
        [SerializeField] private GameObject       _gobImageLoading;     // Loading icon image

        /// <summary>
        /// Taken from the same GameObject in Awake, so SetData and the select methods need a Toggle
        /// there.
        /// </summary>
        private Toggle _tgTrack;
        private Action<bool> OnValChange;
        /// <summary>
        /// Captured in Awake so SetLoadingState can restore the original color after graying the
        /// name.
        /// </summary>
        private Color _defaultSongNameColor;

        public SongData SongData { get; private set; }
        public WorldPlayListData PlaylistData { get; private set; }
        public bool IsLoading { get; private set; }

        // ── Per-file loading state ────────────────────────────────────────────
        public DownloadStatus MusicDownloadStatus { get; set; }
        public DownloadStatus TimelineDownloadStatus { get; set; }
        public float MusicDownloadProgress { get; set; }
        public float TimelineDownloadProgress { get; set; }

        private void Awake()
        {
            _tgTrack = GetComponent<Toggle>();
            _tgTrack.onValueChanged.AddListener(OnToggleValueChanged);
            if (_tmpSongName != null)
                _defaultSongNameColor = _tmpSongName.color;
        }

        private void OnToggleValueChanged(bool isOn)
        {
            iconSelected.SetActive(isOn);
            // Runs only on notifying toggle changes. SelectTrackWithoutNotify changes neither the
            // icon nor the callback.
            OnValChange?.Invoke(isOn);
        }

        public void SetData(int index, SongData songData, WorldPlayListData playlistData, ToggleGroup tgGroup, Action<bool> onValueChanged)
        {
            SongData = songData;
            PlaylistData = playlistData;
            _tgTrack.group = tgGroup;
            _tmpSongName.SetText(songData.name);
            _tmpSongArtistName.SetText(playlistData.name);
            
            if (songData.Duration > 0)
            {
                float duration = songData.Duration;
                // For example, 125.7 s gives minute 2 and second 5, shown as 02:05; hours are not
                // shown. A zero or negative duration falls through to the placeholder text.
                int second = Mathf.FloorToInt(duration % 60);
                int minute = Mathf.FloorToInt((duration / 60) % 60);
                _tmpSongTime.SetText(string.Format("{0:00}:{1:00}", minute, second));
            }
            else
            {
                _tmpSongTime.SetText("........"); // placeholder until duration is known
            }
            // The displayed number is 1-based, so index 0 shows 1.
            _tmpSongNumber.SetText((index + 1).ToString());
            // Replaces any callback from an earlier SetData call, so only the latest owner is
            // notified.
            OnValChange = onValueChanged;
        }

        public void SelectTrackWithoutNotify()
        {
            _tgTrack.SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// Setting isOn fires onValueChanged, which shows the selected icon and invokes the stored
        /// callback.
        /// </summary>
        public void SelectTrack()
        {
            _tgTrack.isOn = true;
        }
        
        public void SetControlsInteractable(bool canInteract)
        {
            _tgTrack.interactable = canInteract;
        }

        public void SetLoadingState(bool isLoading, float progress = 0f, bool isFailed = false)
        {
            Debug.Log($"[LoadTrack] SongItem songId = {SongData?.name} => isLoading = {isLoading}, progress = {progress}, isFailed = {isFailed}");
            // Stored before the visual updates so the property reflects the state even when some
            // UI references are unset.
            IsLoading = isLoading;

            // Toggle: non-interactable while loading (blocks selection + hover animation)
            if (_tgTrack != null)
                _tgTrack.interactable = !isLoading;

            // Song name: gray while loading, restore on ready
            if (_tmpSongName != null)
                _tmpSongName.color = isLoading ? Color.gray : _defaultSongNameColor;

            // Duration: hidden while loading
            if (_tmpSongTime != null)
                _tmpSongTime.gameObject.SetActive(!isLoading);

            // "Load Failed!" label
            if (_tmpLoadFailed != null)
            {
                _tmpLoadFailed.gameObject.SetActive(isFailed);
                if (isFailed) _tmpLoadFailed.color = Color.red;
            }

            // Loading progress sub-panel
            if (_gobLoadingProgress != null)
            {
                // The progress panel and the loading icon show only while loading and not failed;
                // a failed row shows just the red label.
                _gobLoadingProgress.SetActive(isLoading && !isFailed);
                if (isLoading && !isFailed)
                {
                    // The Slider is looked up on every call, and progress is written as given, so
                    // the slider's range must match the 0 to 1 values computed below.
                    var slider = _gobLoadingProgress.GetComponentInChildren<Slider>();
                    if (slider != null)
                        slider.value = progress;
                }
            }

            // Loading icon image
            if (_gobImageLoading != null)
                _gobImageLoading.SetActive(isLoading && !isFailed);
        }

        // ── Granular per-file state API ───────────────────────────────────────

        /// <summary>
        /// Called after any per-file state update to derive the overall
        /// isLoading / progress / isFailed flags and push them to the UI.
        /// </summary>
        public void UpdateLoadingState()
        {
            // The row counts as ready only when both files report Success.
            bool isReady         = MusicDownloadStatus    == DownloadStatus.Success
                                && TimelineDownloadStatus == DownloadStatus.Success;
            bool isFailed        = MusicDownloadStatus    == DownloadStatus.Failed
                                || TimelineDownloadStatus == DownloadStatus.Failed;

            // A failure on either file ends loading even if the other is still downloading. For
            // example, music Failed with the timeline at 0.6 gives isLoading false and isFailed
            // true.
            bool isLoading = !isReady && !isFailed;

            float progress = 0f;
            if (isReady)
            {
                progress = 1f;
            }
            else
            {
                // Average of the two file progresses; for example, 0.8 and 0.2 give 0.5. Once both
                // files succeed, progress is forced to 1.
                progress = (MusicDownloadProgress + TimelineDownloadProgress) / 2f;
            }

            SetLoadingState(isLoading, progress, isFailed);
        }
    }
}
