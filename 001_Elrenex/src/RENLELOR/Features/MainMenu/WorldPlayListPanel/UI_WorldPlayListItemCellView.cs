/*
 * Shows one song row in the world playlist scroller: its name, its 1-based position, and either
 * its total duration or live "elapsed / total" time with a progress bar. The controller reuses one
 * cell for different rows by calling `SetData`, then sets the highlight through
 * `SelectTrackWithoutNotify` and the time through `UpdateTimeDisplay` or `ResetTimeDisplay`. The
 * `Toggle` on the same object is set only from code and never raises its change event for these
 * updates.
 */
using System;
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using Random = UnityEngine.Random;

namespace RENLELOR.Features.MainMenu.WorldPlayListPanel
{
	public class UI_WorldPlayListItemCellView : EnhancedScrollerCellView
	{
		[SerializeField] private TextMeshProUGUI _tmpSongName     = default;
		[SerializeField] private TextMeshProUGUI _tmpSongTime     = default;
		[SerializeField] private TextMeshProUGUI _tmpSongNumber     = default;
		[SerializeField] private GameObject iconSelected = default;
		/// <summary>
		/// Root object of the progress bar; it is hidden on reset and shown again whenever progress
		/// is set.
		/// </summary>
		[SerializeField] private GameObject _gobLoadingProgress = default;

		/// <summary>
		/// Looked up in `Awake`; it stays null if the cell object has no `Toggle`.
		/// </summary>
		private Toggle _tgTrack;

		public SongData SongData { get; private set; }

		private void Awake()
		{
			_tgTrack = GetComponent<Toggle>();
			if (_tgTrack != null)
			{
				// Disable interaction on cells - клетки только для отображения
				_tgTrack.interactable = false;
				// Keeps the selected icon in step if the toggle is ever changed through a
				// notifying setter. The code paths in this file set the icon directly instead.
				_tgTrack.onValueChanged.AddListener(OnToggleValueChanged);
			}
		}

		private void OnDestroy()
		{
			if (_tgTrack != null)
			{
				_tgTrack.onValueChanged.RemoveListener(OnToggleValueChanged);
			}
		}

		private void OnToggleValueChanged(bool isOn)
		{
			if (iconSelected != null)
			{
				iconSelected.SetActive(isOn);
			}
		}

		/// <summary>
		/// Resets the time text after storing `songData`, so it shows this song's duration rather
		/// than a previous song's. Index 0 is displayed as "1".
		/// </summary>
		public void SetData(SongData songData, int index)
		{
			SongData = songData;

			_tmpSongName.SetText(songData.name);
			
			// Reset time display
			ResetTimeDisplay();
			
			if (_tmpSongNumber != null)
			{
				_tmpSongNumber.SetText((index + 1).ToString());
			}
		}
		
		public void SelectTrackWithoutNotify()
		{
			SelectTrackWithoutNotify(true);
		}
		
		/// <summary>
		/// `SetIsOnWithoutNotify` does not raise `onValueChanged`, so the icon must be switched
		/// here explicitly.
		/// </summary>
		public void SelectTrackWithoutNotify(bool isOn)
		{
			if (_tgTrack != null)
			{
				_tgTrack.SetIsOnWithoutNotify(isOn);
			}
			if (iconSelected != null)
			{
				iconSelected.SetActive(isOn);
			}
		}
		/// <summary>
		/// Forces the toggle on, because only the current track shows progress. It does not touch
		/// the selected icon.
		/// </summary>
		public void SetLoadingProgress(float progress)
		{
			_tgTrack.SetIsOnWithoutNotify(true);
			if (_gobLoadingProgress != null)
			{
				_gobLoadingProgress.SetActive(true);
				var slider = _gobLoadingProgress.GetComponentInChildren<Slider>();
				if (slider != null)
				{
					slider.value = progress;
				}
			}
		}
		
		/// <summary>
		/// For example, timeElapse 75.5 and totalLength 200 give "1:15 / 3:20" and progress 0.3775.
		/// Minutes have no padding and seconds have two digits.
		/// </summary>
		public void UpdateTimeDisplay(float timeElapse, float totalLength)
		{
			int elapsedMinutes = Mathf.FloorToInt(timeElapse / 60f);
			int elapsedSeconds = Mathf.FloorToInt(timeElapse % 60f);
			int totalMinutes = Mathf.FloorToInt(totalLength / 60f);
			int totalSeconds = Mathf.FloorToInt(totalLength % 60f);
			
			_tmpSongTime.SetText($"{elapsedMinutes}:{elapsedSeconds:00} / {totalMinutes}:{totalSeconds:00}");
			
			// Update progress bar
			float progress = totalLength > 0 ? timeElapse / totalLength : 0f;
			// A zero or negative totalLength gives progress 0 instead of a division by zero.
			SetLoadingProgress(progress);
		}
		
		/// <summary>
		/// Hides the progress bar and shows only the total length, with two-digit minutes. For
		/// example, Duration 200 gives "03:20".
		/// </summary>
		public void ResetTimeDisplay()
		{
			if (_gobLoadingProgress != null)
			{
				_gobLoadingProgress.SetActive(false);
			}
			
			if (SongData != null && SongData.Duration > 0)
			{
				float totalLength = SongData.Duration;
				int totalSeconds = Mathf.FloorToInt(totalLength % 60f);
				int totalMinutes = Mathf.FloorToInt(totalLength / 60f % 60f);
				_tmpSongTime.SetText($"{totalMinutes:00}:{totalSeconds:00}");
			}
			else
			{
				// Shown when there is no song or its Duration is not positive.
				_tmpSongTime.SetText("........");
			}
		}
	}
}
