/*
 * Drives the loading screen shown while the client joins a world. OnEnable shows the UI in front
 * of a dedicated loading camera and resets the progress UI. It then fetches the world's details
 * into the view model, starts a 60-second timeout that reveals cancel and retry buttons, and
 * subscribes to static download events that move the slider and labels. When OnLoadedAll fires, it
 * marks the download complete, waits one second, restores the main camera, hides the screen and
 * unloads the loading scene. OnDisable undoes the event and XR subscriptions. While enabled,
 * LateUpdate forces mouse-cursor control every frame.
 */
using DG.Tweening;
using LottiePlugin;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Log;
using Elrenex.Core.SceneLoader;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Skybox;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using Elrenex.Features.Client.Runner;
using TORREBEX.UI.Management;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using VContainer;

namespace RENLELOR.Features.Loading
{
	[Injectable(Scope.CLIENT_ROOT)]
	public class LoadingWorldProgressController : MonoBehaviour
	{
		private const bool EnableLoadingUiDebugLogs = false;
		[Header("Reference Component")]
		[SerializeField] private LoadingWorldProgressViewModel loadingWorldProgressViewModel;
		[SerializeField] private CameraFilterLoadingWorldProgress cameraFilterLoadingWorldProgress;
		[Header("Slider Elements")]
		[SerializeField] private Material skyboxMaterial;
		[SerializeField] private Slider slider;
		[SerializeField] private TextMeshProUGUI txtLoadingProgressDot;
		[Header("Download Detail Labels")]
		[SerializeField] private TextMeshProUGUI txtDownloadPercent;
		[SerializeField] private TextMeshProUGUI txtDownloadSpeed;
		[SerializeField] private TextMeshProUGUI txtDownloadSize;
		/// <summary>
		/// Set by the first byte-level progress event; after that, string percent events are
		/// ignored so the two sources don't both drive the slider.
		/// </summary>
		private bool _hasByteProgress;
		private float _lastDownloadUiLogTime;
		/// <summary>
		/// These logged flags make each milestone log at most once per enable; OnEnable clears
		/// them.
		/// </summary>
		private bool _loggedDownloadComplete;
		private bool _loggedFirstDownloadProgressState;
		private bool _loggedFirstFallbackPercentState;
		private bool _loggedByteProgressCompleteState;
		/// <summary>
		/// Last text written to each label, used by SetTextIfChanged to skip identical writes.
		/// </summary>
		private string _lastDownloadPercentText;
		private string _lastDownloadSpeedText;
		private string _lastDownloadSizeText;

		[Inject] private ProcessingManagerForDownload _processingManagerForDownload;
		[Inject] private ScreenManager _screenManager;
		[Inject] private ClientDataStorage _clientDataStorage;
		[Inject] private Elrenex.Service.Worlds.WorldServiceClient _worldServiceClient;
		[Inject] private JoinWorldRequester _joinWorldRequester;
		private SkyboxSettings settingSkyboxSettings;
		[Inject] private GlobalSettingsManager _globalSettingManager;
		[Inject] private ReticleManager _reticleManager;
		
        [SerializeField] private Button _btnCancel;
        [SerializeField] private Button _btnRetry;

		/// <summary>
		/// Set once OnLoadedAll arrives; the timeout routine reads it to decide whether to show the
		/// cancel and retry buttons.
		/// </summary>
		private bool _isDownloadCompleted;
		private Coroutine _checkButtonsCoroutine;
		private readonly List<XRInputSubsystem> _xrInputSubsystems = new List<XRInputSubsystem>();
		/// <summary>
		/// Queried from the settings manager on every access, not cached.
		/// </summary>
		private LocationSettings LocationSetting => _globalSettingManager.GetLocationSettings();
		private void Awake()
		{
			// Awake reads injected fields, so injection must have completed before Awake runs. The
			// skybox settings fetched here are reused later by ResetLighting.
			SettingLocalization();
			settingSkyboxSettings = _globalSettingManager.GetSkyboxSettings();

            _btnCancel.onClick.AddListener(OnCancelBackToPreWorld);
            _btnRetry.onClick.AddListener(OnReconnectCurrentWorld);
        }

        /// <summary>
        /// Hides both timeout buttons before asking the requester to return to the previous world,
        /// so they can't be pressed twice.
        /// </summary>
        private void OnCancelBackToPreWorld()
        {
            if (_btnCancel != null)
            {
                _btnCancel.gameObject.SetActive(false);
            }

            if (_btnRetry != null)
            {
                _btnRetry.gameObject.SetActive(false);
            }

            _joinWorldRequester.BackToPreWorld();
        }

        /// <summary>
        /// Resets the screen to a fresh attempt: it hides the buttons, clears the completion flag
        /// and slider, and restarts the 60-second timer before rejoining. Otherwise the old timer
        /// could reveal the buttons early.
        /// </summary>
        private void OnReconnectCurrentWorld()
        {
            if (_btnCancel != null)
            {
                _btnCancel.gameObject.SetActive(false);
            }

            if (_btnRetry != null)
            {
                _btnRetry.gameObject.SetActive(false);
            }

            _isDownloadCompleted = false;
            if (slider != null)
            {
                slider.value = 0;
            }

            if (_checkButtonsCoroutine != null)
            {
                StopCoroutine(_checkButtonsCoroutine);
            }

            _checkButtonsCoroutine = StartCoroutine(CheckAndShowButtonsRoutine());
            _joinWorldRequester.RejoinLatestWorld();
        }

        private void SettingLocalization()
		{
			// Only an en_US setting loads English; every other language falls back to vi_VN.
			LocalizationManager.Instance.LoadLanguagePack(LocationSetting.Language == CultureCodes.en_US ? CultureCodes.en_US : CultureCodes.vi_VN);
		}

		/// <summary>
		/// Failures are caught and logged so OnEnable still goes on to subscribe and start
		/// progress; the view model then keeps whatever values it held before.
		/// </summary>
		private async Task GetCurrentWorldData(string worldId)
		{
			try
			{
				WorldData worldData = await _worldServiceClient.GetWorldByID(worldId);
				loadingWorldProgressViewModel.Setdata(worldData);
			}
			catch (System.Exception e)
			{
				Debug.LogError("Get World Data fail: " + e.Message);
			}
		}

		async void OnEnable()
		{
			// The null-conditional chain logs "<null>" when either the storage or the loading
			// world id is missing.
			SceneTransitionFlowLogger.Log("LoadingUI", "ProgressScreenOnEnable", $"worldLoading={_clientDataStorage?.GetWorldIdLoading() ?? "<null>"}", this);
			ShowLoadingScreen();

			if (_btnCancel != null)
			{
				_btnCancel.gameObject.SetActive(false);
			}

			if (_btnRetry != null)
			{
				_btnRetry.gameObject.SetActive(false);
			}

			_isDownloadCompleted = false;
			slider.value = 0;
			_hasByteProgress = false;
			_loggedDownloadComplete = false;
			_loggedFirstDownloadProgressState = false;
			_loggedFirstFallbackPercentState = false;
			_loggedByteProgressCompleteState = false;
			ResetDownloadLabels();
			_xrInputSubsystems.Clear();
			// Fills the list with the XR input subsystem instances present right now, so the
			// headset's tracking-origin changes can re-show the screen.
			SubsystemManager.GetInstances<XRInputSubsystem>(_xrInputSubsystems);
			SceneTransitionFlowLogger.Log("LoadingUI", "ProgressScreenTrackingSubscribed", $"xrSubsystems={_xrInputSubsystems.Count}", this);
			foreach (XRInputSubsystem subsystem in _xrInputSubsystems)
			{
				subsystem.trackingOriginUpdated += OnTrackingOriginUpdated;
			}

			if (_clientDataStorage != null && !string.IsNullOrEmpty(_clientDataStorage.GetWorldIdLoading()))
			{
				SceneTransitionFlowLogger.Log("LoadingUI", "GetCurrentWorldDataStart", $"world={_clientDataStorage.GetWorldIdLoading()}", this);
				await GetCurrentWorldData(_clientDataStorage.GetWorldIdLoading());
				SceneTransitionFlowLogger.Log("LoadingUI", "GetCurrentWorldDataDone", $"world={_clientDataStorage.GetWorldIdLoading()}", this);
				// The await may finish after the object was disabled or destroyed. Returning here
				// prevents subscribing events and starting coroutines that OnDisable has already
				// had its chance to remove.
				if (this == null || !isActiveAndEnabled)
				{
					return;
				}
			}

			// Stops any timeout routine left from an earlier attempt before starting a new one.
			StopAllCoroutines();
			_checkButtonsCoroutine = StartCoroutine(CheckAndShowButtonsRoutine());

			ProcessingManagerForComponent.OnLoadedAll += OnListenerLoadedAll;
			ProcessingManager.OnUpdateDownloadPercent += OnListenerDownloadPercent;
			ProcessingManager.OnUpdateDownloadProgress += OnListenerDownloadProgress;
			SceneTransitionFlowLogger.Log("LoadingUI", "ProgressEventsSubscribed", null, this);
			// The events are subscribed before StartProgress, so progress from the download
			// manager reaches the UI from this point on.
			StartProgress();
		}

		private IEnumerator CheckAndShowButtonsRoutine()
		{
			// WaitForSeconds counts in scaled time, so the 60 seconds stretch if the time scale is
			// lowered.
			yield return new WaitForSeconds(60f);
			
			if (!_isDownloadCompleted)
			{
				if (_btnCancel != null)
				{
					_btnCancel.gameObject.SetActive(true);
				}

				if (_btnRetry != null)
				{
					_btnRetry.gameObject.SetActive(true);
				}
				SceneTransitionFlowLogger.Log("LoadingUI", "TimeoutButtonsShown", $"isDownloadCompleted={_isDownloadCompleted}", this);
			}
		}

		private void OnDisable()
		{
			SceneTransitionFlowLogger.Log("LoadingUI", "ProgressScreenOnDisable", null, this);
			// Returns control to reticle mode, undoing what LateUpdate applies every frame.
			LockPlayerCursor(false);

			_xrInputSubsystems.Clear();
			// The subsystem list is queried again here rather than reused, then each handler is
			// removed.
			SubsystemManager.GetInstances<XRInputSubsystem>(_xrInputSubsystems);
			foreach (XRInputSubsystem subsystem in _xrInputSubsystems)
			{
				subsystem.trackingOriginUpdated -= OnTrackingOriginUpdated;
			}

            ProcessingManagerForComponent.OnLoadedAll -= OnListenerLoadedAll;
            ProcessingManager.OnUpdateDownloadPercent -= OnListenerDownloadPercent;
            ProcessingManager.OnUpdateDownloadProgress -= OnListenerDownloadProgress;
            SceneTransitionFlowLogger.Log("LoadingUI", "ProgressEventsUnsubscribed", null, this);
		}

		private void OnListenerDownloadPercent(string percent)
		{
			if (_hasByteProgress)
			{
				return;
			}

			if (!_loggedFirstFallbackPercentState)
			{
				_loggedFirstFallbackPercentState = true;
				SceneTransitionFlowLogger.Log("LoadingUI", "FallbackPercentReceived", $"percent={percent}", this);
			}
			if (slider != null)
			{
				// The string is a percentage on a 0–100 scale; for example, "45" sets the slider
				// to 0.45.
				slider.value = float.Parse(percent) / 100;
			}
			else
			{
				LogHelper.LogWarning("Slider is not assigned in the LoadingWorldProgressController.");
			}
		}

		private void OnListenerDownloadProgress(DownloadProgressInfo info)
		{
			_hasByteProgress = true;
			// Clamping keeps the slider and labels in range; for example, a value of 1.02 becomes
			// 1 and -0.1 becomes 0.
			float normalized = Mathf.Clamp01(info.Percent01);
			if (!_loggedFirstDownloadProgressState)
			{
				_loggedFirstDownloadProgressState = true;
				SceneTransitionFlowLogger.Log("LoadingUI", "ByteProgressReceivedFirst", $"percent={Mathf.RoundToInt(normalized * 100f)} downloaded={info.DownloadedBytes} total={info.TotalBytes} speed={info.SpeedBytesPerSec:0.##} jobs={info.DebugTotalJobs}", this);
			}
			if (slider != null)
			{
				slider.value = normalized;
			}

			if (txtDownloadPercent != null)
			{
				// For example, 0.456 becomes RoundToInt(45.6) = 46, which shows as "46%".
				SetTextIfChanged(txtDownloadPercent, ref _lastDownloadPercentText, $"{Mathf.RoundToInt(normalized * 100f)}%");
			}

			if (txtDownloadSpeed != null)
			{
				SetTextIfChanged(txtDownloadSpeed, ref _lastDownloadSpeedText, FormatSpeed(info.SpeedBytesPerSec));
			}

			if (txtDownloadSize != null)
			{
				SetTextIfChanged(txtDownloadSize, ref _lastDownloadSizeText, FormatDownloadSize(info.DownloadedBytes, info.TotalBytes, normalized));
			}

			// A total of zero or less at 100% is logged as cached, matching the "Cached" label
			// from FormatDownloadSize.
			if (normalized >= 1f && !_loggedByteProgressCompleteState)
			{
				_loggedByteProgressCompleteState = true;
				SceneTransitionFlowLogger.Log("LoadingUI", "ByteProgressCompleted", $"downloaded={info.DownloadedBytes} total={info.TotalBytes} cached={info.TotalBytes <= 0}", this);
			}
		}

		private void ResetDownloadLabels()
		{
			// The caches are cleared first so the reset values are always written, even if a label
			// already showed them, because null never equals the new text.
			_lastDownloadPercentText = null;
			_lastDownloadSpeedText = null;
			_lastDownloadSizeText = null;

			if (txtDownloadPercent != null)
			{
				SetTextIfChanged(txtDownloadPercent, ref _lastDownloadPercentText, "0%");
			}

			if (txtDownloadSpeed != null)
			{
				SetTextIfChanged(txtDownloadSpeed, ref _lastDownloadSpeedText, FormatSpeed(0f));
			}

			if (txtDownloadSize != null)
			{
				SetTextIfChanged(txtDownloadSize, ref _lastDownloadSizeText, FormatDownloadSize(0, 0, 0f));
			}
		}

		/// <summary>
		/// Writes to the label only when the text differs, and updates the caller's cache field
		/// through ref so the next comparison uses the new value.
		/// </summary>
		private static void SetTextIfChanged(TextMeshProUGUI text, ref string previousValue, string nextValue)
		{
			if (text == null || previousValue == nextValue)
			{
				return;
			}

			previousValue = nextValue;
			text.text = nextValue;
		}

		/// <summary>
		/// Picks the unit by threshold. For example, 1536 gives "1.5 KB/s", 2097152 gives "2.0
		/// MB/s", and negative speeds show "0 B/s".
		/// </summary>
		private static string FormatSpeed(float bytesPerSec)
		{
			if (bytesPerSec >= 1024f * 1024f)
			{
				return $"{bytesPerSec / (1024f * 1024f):0.0} MB/s";
			}

			if (bytesPerSec >= 1024f)
			{
				return $"{bytesPerSec / 1024f:0.0} KB/s";
			}

			return $"{Mathf.Max(0f, bytesPerSec):0} B/s";
		}

		/// <summary>
		/// Uses the same thresholds with an optional decimal. For example, 1536 gives "1.5 KB",
		/// 1048576 gives "1 MB", and a negative count gives "0 B".
		/// </summary>
		private static string FormatSize(long bytes)
		{
			if (bytes >= 1024L * 1024L)
			{
				return $"{bytes / (1024f * 1024f):0.#} MB";
			}

			if (bytes >= 1024L)
			{
				return $"{bytes / 1024f:0.#} KB";
			}

			return $"{(bytes < 0 ? 0 : bytes)} B";
		}

		private static string FormatDownloadSize(long downloadedBytes, long totalBytes, float percent01)
		{
			// "Cached" appears only when no bytes were expected and progress is complete. Reset's
			// (0, 0, 0) still yields "0 B / 0 B".
			if (totalBytes <= 0 && percent01 >= 1f)
			{
				return "Cached";
			}

			return $"{FormatSize(downloadedBytes)} / {FormatSize(totalBytes)}";
		}

		async void OnListenerLoadedAll()
		{
			try
			{
				SceneTransitionFlowLogger.Log("LoadingUI", "OnLoadedAllReceived", null, this);
				// Setting this before the delay keeps a timeout that elapses during the wait from
				// showing the buttons.
				_isDownloadCompleted = true;
				//delay a little bit before stop progress so client can properly join world
				//otherwise sometimes the scene is being unloaded while the client is still joining
				await Task.Delay(1000);
				SceneTransitionFlowLogger.Log("LoadingUI", "OnLoadedAllDelayDoneStopProgress", null, this);
				StopProgress();
			}
			catch (System.Exception e)
			{
				Debug.LogError("Failed to load LoadingWorldProgressScreen. " + e.Message);
			}
		}

		private void StartProgress()
		{
			SceneTransitionFlowLogger.Log("LoadingUI", "StartProgress", null, this);
			ResetLighting();
			// StopProgress disables this layer filter again, so the two calls form a pair.
			cameraFilterLoadingWorldProgress.EnableLayerFilter();
		}

		private void ResetLighting()
		{
			SceneTransitionFlowLogger.Log("Lighting", "ResetLoadingLightingStart", $"skybox={(skyboxMaterial != null ? skyboxMaterial.name : "<null>")}", this);
			// Reset lighting in scene
			RenderSettings.subtractiveShadowColor = new Color(1f,1f,1f,1f);

			// The skybox settings come from Awake, so this relies on Awake having run. The
			// serialized material is applied through those settings, not set on RenderSettings
			// directly.
			settingSkyboxSettings.Material = skyboxMaterial;
			settingSkyboxSettings.ApplySettings();
			SceneTransitionFlowLogger.Log("Lighting", "ResetLoadingLightingApplied", $"renderSkybox={(RenderSettings.skybox != null ? RenderSettings.skybox.name : "<null>")}", this);
		}

		private async void StopProgress()
		{
			SceneTransitionFlowLogger.Log("LoadingUI", "StopProgressStart", null, this);
			// The main camera is restored before the screen is hidden, and the loading scene is
			// unloaded only after the hide has completed.
			EnableLoadingCamera(false);
			cameraFilterLoadingWorldProgress.DisableLayerFilter();
			SceneTransitionFlowLogger.Log("LoadingUI", "HideProgressScreenStart", null, this);
			await _screenManager.Hide<LoadingWorldProgressScreen>();
			SceneTransitionFlowLogger.Log("LoadingUI", "HideProgressScreenDone", null, this);
			await ClientSceneLoader.UnloadLoadingSceneAsync();
			SceneTransitionFlowLogger.Log("LoadingUI", "StopProgressDone", null, this);
		}

		void OnApplicationFocus(bool hasFocus)
		{
			if (hasFocus)
			{
				_xrInputSubsystems.Clear();
				SubsystemManager.GetInstances<XRInputSubsystem>(_xrInputSubsystems);
				foreach (XRInputSubsystem subsystem in _xrInputSubsystems)
				{
					// On regaining focus, every XR input subsystem is asked for a floor-level
					// origin and a recenter. The success results of both calls are not checked.
					subsystem.TrySetTrackingOriginMode(TrackingOriginModeFlags.Floor);
					subsystem.TryRecenter();
				}
			}
		}

		void OnTrackingOriginUpdated(XRInputSubsystem subsystem)
		{
			// Nothing happens when the headset doesn't report user presence or reports it as
			// false. When the user is present, the UI is repositioned to face the loading camera
			// after the origin change.
			if (InputDevices.GetDeviceAtXRNode(XRNode.Head)
				.TryGetFeatureValue(CommonUsages.userPresence, out bool isUserPresent
			))
			{
				if (isUserPresent)
				{
					SceneTransitionFlowLogger.Log("LoadingUI", "TrackingOriginUpdatedShowLoadingScreen", null, this);
					ShowLoadingScreen();
				}
			}
		}

		private void ShowLoadingScreen()
		{
			SceneTransitionFlowLogger.Log("LoadingUI", "ShowLoadingScreen", null, this);
			EnableLoadingCamera(true);
			_screenManager.DisplayUIFacingLoadingCamera(gameObject);
			SceneTransitionFlowLogger.Log("LoadingUI", "DisplayUIFacingLoadingCameraDone", null, this);
		}

		private void LateUpdate()
		{
			// Runs every frame while enabled, so the mouse-cursor mode wins over any other code
			// that changes the control mode during loading.
			LockPlayerCursor(true);
		}

		private void LockPlayerCursor(bool isLocked)
		{
			// True maps to mouse-cursor mode and false to reticle mode.
			_reticleManager.SetControlMode((isLocked) ? ReticleManager.ControlMode.MouseCursor : ReticleManager.ControlMode.Reticle);
		}

		private void EnableLoadingCamera(bool isLoading)
		{
			var loadingCamera = HardwareComponentReferences.Instance.LoadingCamera;
			var mainCamera = HardwareComponentReferences.Instance.MainCameraTransform;

			// If either camera reference is missing, nothing changes and only the skip is logged.
			if (loadingCamera != null && mainCamera != null)
			{
				loadingCamera.enabled = isLoading;
				var cameraData = mainCamera.GetUniversalAdditionalCameraData();
				// While loading, the main camera becomes an overlay and the loading camera is
				// enabled. Passing false disables the loading camera and makes the main camera a
				// base camera again.
				cameraData.renderType = isLoading ? CameraRenderType.Overlay : CameraRenderType.Base;
				SceneTransitionFlowLogger.Log(
					"Camera",
					"LoadingCameraStateChanged",
					$"isLoading={isLoading} loadingCamera={loadingCamera.name} mainCamera={mainCamera.name} mainRenderType={cameraData.renderType}",
					this);
			}
			else
			{
				SceneTransitionFlowLogger.Log(
					"Camera",
					"LoadingCameraStateSkippedMissingCamera",
					$"isLoading={isLoading} hasLoadingCamera={loadingCamera != null} hasMainCamera={mainCamera != null}",
					this);
			}
		}

		/// <summary>
		/// Editor context-menu action that rejoins directly, without the UI reset done by
		/// OnReconnectCurrentWorld.
		/// </summary>
		[ContextMenu("Reconnect")]
		private void Reconnect()
		{
			_joinWorldRequester.RejoinLatestWorld();
		}
	}
}
