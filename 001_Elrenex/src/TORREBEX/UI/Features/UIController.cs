/*
 * Runs the client's world-space UI: it loads localization, shows login, loading, notification,
 * main-menu, toast and alert screens at small world scales, and places each in front of the
 * camera. When every component has finished setup, it switches to reticle mode, shows the
 * notification screen, then finds the UsersRoomManager to listen for control-authority changes. A
 * reticle hit on another player opens that player's profile on the main menu's social panel,
 * guarded by an in-progress flag and a cooldown. An authority change can show an alert dialog that
 * offers to open the main menu on the playlist tab and hides itself after ten seconds unless OK
 * was clicked.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fusion;
using RENLELOR.Features.Login;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Notification;
using RENLELOR.Features.Screens;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Networking.Checker;
using Elrenex.Core.GameState;
using Elrenex.Core.SceneLoader;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Utils;
using RENLELOR.Features.Loading;
using RENLELOR.Features.Popups;
using AlertType = RENLELOR.Features.Screens.AlertType;
using System.Threading.Tasks;
using ZBase.UnityScreenNavigator.Foundation;   
using UnityEngine;
using VContainer;
namespace TORREBEX.UI.Features
{
    [Injectable(Scope.CLIENT_ROOT)]
    public partial class UIController : MonoBehaviour
    {
        /// <summary>
        /// Checked for null before use, because SubscribeReticle runs from both OnEnable and Start;
        /// if this is not yet set when OnEnable runs, the call in Start can still subscribe.
        /// </summary>
        [Inject] private ReticleManager _reticleManager;
        [Inject] private ScreenManager _screenManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private PanelManager _panelManager;
        [Inject] private ClientRunner _clientRunner;
        [Inject] private GlobalSettingsManager _globalSettingManager;
        /// <summary>
        /// Computed on every access, so each read asks the settings manager again.
        /// </summary>
        private LocationSettings _locationSetting => _globalSettingManager.GetLocationSettings();
        
        
        
        private Transform _cameraTransform;
        /// <summary>
        /// Keeps the reticle handler from being added twice when both OnEnable and Start subscribe.
        /// </summary>
        private bool _isSubscribedToReticle;
        /// <summary>
        /// Starts at negative infinity so the first selection always passes the cooldown:
        /// unscaledTime minus negative infinity is positive infinity.
        /// </summary>
        private float _lastOpenProfileHandledUnscaledTime = float.NegativeInfinity;
        /// <summary>
        /// Uses unscaled time, so a paused or slowed timescale does not stretch it; if handling
        /// ended at 10.0 s, selections before 10.45 s are ignored.
        /// </summary>
        private const float OpenProfileMainMenuCooldownSeconds = 0.45f;
        /// <summary>
        /// True while OpenProfileForPlayerHitAsync runs, so overlapping selections are dropped
        /// rather than queued.
        /// </summary>
        private bool _openProfileForPlayerInProgress;
        private UsersRoomManager _usersRoomManager;
        /// <summary>
        /// Last known control authority; the authority handler compares each new value with this to
        /// tell whether the local player gained or lost control.
        /// </summary>
        private PlayerRef _previousControlAuthority = PlayerRef.None;
        #region  Custom

        private void Start()
        {
            // Needs HardwareComponentReferences.Instance to exist by the time Start runs.
            _cameraTransform = HardwareComponentReferences.Instance.MainCameraTransform.transform;
            SetUpLocalization();
            SubscribeReticle();
        }
        
        private void OnEnable()
        {
            // A lost network connection hides the main menu screen.
            NetworkConnectivityChecker.OnConnectionLost += TestHideMainMenuScreen;
            // The rest of the UI flow starts from this event, not from Start.
            ProcessingManagerForComponent.OnAllComponentSetupDone += OnListenerLoadedAll;
            
            SubscribeReticle();
        }

        private void OnDisable()
        {
            NetworkConnectivityChecker.OnConnectionLost -= TestHideMainMenuScreen;
            ProcessingManagerForComponent.OnAllComponentSetupDone -= OnListenerLoadedAll;
            
            UnsubscribeReticle();
            
            // The room manager is only found after setup completes, so it may still be null here.
            if (_usersRoomManager != null)
            {
                _usersRoomManager.OnChangeControlAuthority -= OnListenerChangeControlAuthority;
            }
        }
        
        private void SubscribeReticle()
        {
            // The flag check comes first, so a repeat call is a no-op once subscribed.
            if (_isSubscribedToReticle) return;
            if (_reticleManager == null) return;

            _reticleManager.OnTargetSelected += OnReticleTargetSelected;
            _isSubscribedToReticle = true;
        }

        private void UnsubscribeReticle()
        {
            if (!_isSubscribedToReticle) return;
            if (_reticleManager == null) return;

            _reticleManager.OnTargetSelected -= OnReticleTargetSelected;
            _isSubscribedToReticle = false;
        }
        #endregion
        
        #region Setup And Show UI

        private Coroutine fadeCoroutine;
        private LocalizationManager localizationManager;
        private string localizationDirectory;
        /// <summary>
        /// The pack folder must be set before a pack is loaded; English is loaded as the starting
        /// language.
        /// </summary>
        void SetUpLocalization()
        {
            localizationManager = LocalizationManager.Instance;
            localizationDirectory = Constant.LocalizationDirectory;  
            localizationManager.SetLocalizationPacksLocation(localizationDirectory);

            localizationManager.LoadLanguagePack(CultureCodes.en_US);
        }

        void ChangeLanguage(Elrenex.Core.Localization.Runtime.CultureCodes languageCode)
        {
            LocalizationManager.Instance.LoadLanguagePack(languageCode);
        }
        
        
        /// <summary>
        /// Waits to the end of the frame, shows the loading screen, then swaps it for the login
        /// screen after one second.
        /// </summary>
        IEnumerator WaitInstanceMainCamera()
        {
            yield return new WaitForEndOfFrame();
            ShowLoadingScreen();
            StartCoroutine(PlayShowLoginScreen(1f));
        }

        IEnumerator PlayShowLoginScreen(float delay)
        {
            yield return new WaitForSeconds(delay);
            HideLoadingScreen();
            ShowLoginScreen();
        }
        
        /// <summary>
        /// Fire-and-forget; scale 0.0008 turns a 1000-unit canvas into 0.8 world units.
        /// </summary>
        private async void ShowLoadingScreen()
        {
            var loadingScreenPrefab = await _screenManager.Show<LoadingScreen>(false,
                new ScreenConfig().GetBuilder().WithData("Welcome to the Loading!")
                    .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f)).Build());
        }
        
        private async void HideLoadingScreen()
        {
            await _screenManager.Hide<LoadingScreen>();
        }

        /// <summary>
        /// Reparenting with worldPositionStays true keeps the intro object where it is in the world
        /// while it moves under the login screen.
        /// </summary>
        public async Task<LoginScreen> ShowLoginWithLogo(Transform introTransform)
        {
            var loginScreen = await ShowLoginWithFade();
            introTransform.SetParent(loginScreen.transform, true);
            return loginScreen;
        }
        /// <summary>
        /// Returns as soon as the fade starts, not when it ends; the caller gets the screen while
        /// it is still transparent.
        /// </summary>
        public async Task<LoginScreen> ShowLoginWithFade(float duration = 1)
        {
            LoginScreen loginScreen = await ShowLoginScreen();

            CanvasGroup canvasGroup = default;
            loginScreen.TryGetOrAddComponent(ref canvasGroup);
            // Alpha goes to 0 first so DOFade animates from invisible to opaque over the given
            // duration.
            canvasGroup.alpha = 0;

            canvasGroup.DOFade(1, duration);

            return loginScreen;
        }

        private async Task<LoginScreen> ShowLoginScreen()
        {
            var loginScreenPrefab = await _screenManager.Show<LoginScreen>(false,
                new ScreenConfig().GetBuilder().WithData("Welcome to the LoginScreen!")
                    .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f)).Build());

            // Places the screen one unit in front of the camera.
            _screenManager.DisplayUIFacingCamera(loginScreenPrefab.gameObject, 1f);
            return loginScreenPrefab;
        }

        private async void OnListenerLoadedAll()
        {
            // The await order matters: the notification screen is shown before the room-manager
            // listener is attached.
            _reticleManager.SetControlMode(ReticleManager.ControlMode.Reticle, true);
            await ShowNotificationScreen();
            await SetupUsersRoomManagerListener();
        }

        private void OnReticleTargetSelected(GameObject hitObject)
        {
            // Null hits are dropped before any async work starts.
            if (hitObject == null) return;
            OpenProfileForPlayerHitAsync(hitObject);
        }

        /// <summary>
        /// Mouse cursor while the main menu is in the Showing state, and reticle mode otherwise,
        /// including when the screen does not exist.
        /// </summary>
        private void ApplyReticleModeForMainMenuState()
        {
            if (_reticleManager == null) return;

            var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
            var isMainMenuShowing = mainMenuScreen != null && mainMenuScreen.CurrentState == UIState.Showing;

            _reticleManager.SetControlMode(
                isMainMenuShowing ? ReticleManager.ControlMode.MouseCursor : ReticleManager.ControlMode.Reticle,
                false);
        }
        /// <summary>
        /// Opens the social profile of the player hit by the reticle (NetworkPlayerController → UserId → social → profile).
        /// </summary>
        private async Task OpenProfileForPlayerHitAsync(GameObject hitObject)
        {
            if (hitObject == null) return;
            // A second selection during an open is dropped, and so is any selection within the
            // cooldown after the last open finished.
            if (_openProfileForPlayerInProgress) return;
            if (Time.unscaledTime - _lastOpenProfileHandledUnscaledTime < OpenProfileMainMenuCooldownSeconds) return;

            _openProfileForPlayerInProgress = true;
            try
            {
                // Look for the network player controller on the hit object, its parents or its children.
                NetworkPlayerController nc =
                    hitObject.GetComponent<NetworkPlayerController>()
                    ?? hitObject.GetComponentInParent<NetworkPlayerController>()
                    ?? hitObject.GetComponentInChildren<NetworkPlayerController>();
                // Logs and stops when no controller is found on the object, its parents or its
                // children; the finally block still runs.
                if (nc == null)
                {
                    Debug.LogWarning($"<color=orange>[UIController] No NetworkPlayerController found for hit: {hitObject.name}</color>");
                    return;
                }

                // Ignore the local player's own avatar.
                if (nc.HasInputAuthority)
                {
                    return;
                }

                // The UserId may not have arrived over the network yet.
                var userId = nc.UserId.ToString();
                if (string.IsNullOrEmpty(userId))
                {
                    // Polls at most 10 times, 100 ms apart, so it waits about one second before
                    // giving up.
                    for (int i = 0; i < 10 && string.IsNullOrEmpty(userId); i++)
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                        userId = nc.UserId.ToString();
                    }
                }

                if (string.IsNullOrEmpty(userId))
                {
                    Debug.LogWarning($"<color=orange>[UIController] UserId still empty after wait for hit: {hitObject.name}</color>");
                    return;
                }

                // Exceptions while showing the menu or panels are caught here and not logged; the
                // outer finally still resets state.
                try
                 {
                     // Show the MainMenu on the Social tab, then open the player's profile.
                     MainMenuScreen mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                     // A main menu that is already showing is reused as it is, with no tab change;
                     // only a hidden or missing menu is opened on the Social tab.
                     if (mainMenuScreen == null || mainMenuScreen.CurrentState != UIState.Showing)
                     {
                         var preferredScale = new Vector3(0.0008f, 0.0008f, 0.0008f);
                         var config = new ScreenConfig()
                             .GetBuilder()
                             .WithData(MainMenuScreen.MainMenuGlobalTab.Social)
                             .WithScale(preferredScale)
                             .Build();

                         mainMenuScreen = await _screenManager.Show<MainMenuScreen>(false, config);
                         
                     }

                     // Each early return still reaches the finally block, which clears the flag
                     // and starts the cooldown.
                     if (mainMenuScreen == null) return;
                     if (mainMenuScreen.LeftWindow == null) return;

                     var socialPanel = await mainMenuScreen.LeftWindow.OnShowSocialPanel(false);
                     if (socialPanel == null) return;

                     var profilePanel = socialPanel.GetComponent<ProfilePanelController>();
                     if (profilePanel == null) return;

                     // Give the UI a brief moment to finish panel layout/components.
                     await System.Threading.Tasks.Task.Delay(500);
                     profilePanel.SetInitialProfileUserId(userId);
                     // Re-centres the menu one unit ahead after the profile id is set.
                     _screenManager.DisplayUIFacingCamera(mainMenuScreen.gameObject, 1f);
                 }
                 catch
                 {
                 }
             }
            finally
            {
                // The cooldown is measured from the end of handling, so a slow open followed by a
                // quick second selection is still blocked for 0.45 s.
                _openProfileForPlayerInProgress = false;
                ApplyReticleModeForMainMenuState();
                _lastOpenProfileHandledUnscaledTime = Time.unscaledTime;
            }
        }
        
        /// <summary>
        /// Smaller scale (0.0003) than the other screens; Setup is called before the screen is
        /// placed in front of the camera.
        /// </summary>
        private async Task<NotificationScreen> ShowNotificationScreen()
        {
            var notificationScreenPrefab = await _screenManager.Show<NotificationScreen>(false,
                new ScreenConfig().GetBuilder().WithData("Welcome to the NotificationScreen!")
                    .WithScale(new Vector3(0.0003f, 0.0003f, 0.0003f)).Build());

            notificationScreenPrefab.Setup();
            _screenManager.DisplayUIFacingCamera(notificationScreenPrefab.gameObject, 1f);
            return notificationScreenPrefab;
        }

        /// <summary>
        /// Hides the login screen before showing the menu, then calls the screen manager's
        /// main-menu change hook.
        /// </summary>
        private async void ShowMainMenuScreen()
        {
            await _screenManager.Hide<LoginScreen>();
            var mainMenuScreenPrefab = await _screenManager.Show<MainMenuScreen>(false,
                new ScreenConfig().GetBuilder().WithData("Welcome to the MainMenuScreen!")
                    .WithScale(new Vector3(0.0006f, 0.0006f, 0.0006f)).Build());

            _screenManager.DisplayUIFacingCamera(mainMenuScreenPrefab.gameObject, 1f);
            _screenManager.OnChangeMainMenuHandler();
        }

        /// <summary>
        /// Example with distance 1: the object goes one unit along the camera's forward, turns only
        /// about the vertical axis to match the camera's yaw, then its height is replaced by camera
        /// height plus 0.13.
        /// </summary>
        private void TestDisplayUIFacingCamera(GameObject targetObject, float distance)
        {
            Vector3 newPosition = _cameraTransform.position + (_cameraTransform.forward * distance);
            targetObject.transform.localPosition = newPosition;
            // set rotate follow rotate camera
            targetObject.transform.localRotation = Quaternion.Euler(0, _cameraTransform.eulerAngles.y, 0);
            Vector3 targetTransform = targetObject.transform.position;
            targetObject.transform.localPosition = new Vector3(targetTransform.x, _cameraTransform.position.y + 0.13f, targetTransform.z);
        }
        
        #endregion
        
        #region Variable Localization
        
        /// <summary>
        /// Runs from the component's context menu in the Unity editor.
        /// </summary>
        [ContextMenu("TestChangeENLanguage")]
        public void TestChangeENLanguage()
        {
            ChangeLanguage(CultureCodes.en_US);
        }
        [ContextMenu("TestChangeVNLanguage")]
        public void TestChangeVNLanguage()
        {
            ChangeLanguage(CultureCodes.vi_VN);
        }
        
        #endregion
        #region Test Open & show UiView
        [ContextMenu("TestShowMainMenuScreen")]
        public void TestShowMainMenuScreen()
        {
            ShowMainMenuScreen();
        }
        
        /// <summary>
        /// Also subscribed to connection loss in OnEnable.
        /// </summary>
        [ContextMenu("Hide Main Menu Screen")]
        public async void TestHideMainMenuScreen()
        {
            await _screenManager.Hide<MainMenuScreen>();
            _screenManager.OnChangeMainMenuHandler();
        }
        
        [ContextMenu("Test Show Toast Screen")]
        public async void TestShowToastScreen()
        {
            // The popup config is passed as the screen data, and the toast is placed one unit in
            // front of the camera.
            PopupConfig config = new PopupConfig
            {
                Title = "Toast Screen Title",
                Message = "Toast Screen Message",
            };
            var toastScreenPrefab = await _screenManager.Show<ToastScreen>(false,
                new ScreenConfig().GetBuilder().WithData(config)
                    .WithScale(Vector3.one * 0.0008f).Build());
            _screenManager.DisplayUIFacingCamera(toastScreenPrefab.gameObject, 1f);
        }
        
        [ContextMenu("Test Hide Toast Screen")]
        public async void TestHideToastScreen()
        {
            await _screenManager.Hide<ToastScreen>();
        }
        
        #endregion
        /// <summary>
        /// Removing the old handler first means repeated setup leaves one subscription; the manager
        /// is found by a scene search with one retry after one second, and if both searches fail no
        /// listener is attached.
        /// </summary>
        private async Task SetupUsersRoomManagerListener()
        {
            // Setup listener for authority changes
            if (_usersRoomManager != null)
            {
                _usersRoomManager.OnChangeControlAuthority -= OnListenerChangeControlAuthority;
            }

            _usersRoomManager = FindAnyObjectByType<UsersRoomManager>();
            if (_usersRoomManager == null)
            {
                // Wait a bit and try again
                await Task.Delay(1000);
                _usersRoomManager = FindAnyObjectByType<UsersRoomManager>();
            }

            if (_usersRoomManager != null)
            {
                // The current authority becomes the baseline, so the first event is compared
                // against it rather than against PlayerRef.None.
                _previousControlAuthority = _usersRoomManager.ControlAuthority;
                _usersRoomManager.OnChangeControlAuthority += OnListenerChangeControlAuthority;
            }
        }

        /// <summary>
        /// isHost and wasHost are computed before the stored authority is overwritten. Example:
        /// stored authority is the local player A and B arrives, so wasHost is true and isHost is
        /// false, and the warning dialog is chosen.
        /// </summary>
        private async void OnListenerChangeControlAuthority(PlayerRef playerRef)
        {
            if (_clientRunner == null || _clientRunner._runner == null) return;

            var localPlayer = _clientRunner._runner.LocalPlayer;
            var isHost = localPlayer == playerRef;
            var wasHost = localPlayer == _previousControlAuthority;
            var oldAuthority = _previousControlAuthority;
            _previousControlAuthority = playerRef;

            // Avoid double handling if the same authority value arrives again.
            if (playerRef == oldAuthority) return;

            // If the MainMenu screen is not visible, tell the player and offer to open it on the Music tab.
            var mainMenu = _screenManager.GetScreen<MainMenuScreen>();
            // Visibility here uses activeInHierarchy, not the CurrentState check used for reticle
            // mode.
            var mainMenuVisible = mainMenu != null && mainMenu.gameObject.activeInHierarchy;
            
             if (!mainMenuVisible)
             {
                // Runs only when OK is clicked; the returned task is discarded.
                Action onApply = () =>
                {
                    _ = ShowMainMenuAndSwitchPanel(isHost);
                };
                // When the local player neither gains nor loses control, no dialog is shown.
                if (isHost)
                {
                    await ShowScreenDialogMessage(
                        "You Can Now Control Music Player",
                        "The previous music controller has left the World. You are now the earliest active player and have been granted to control Music Player",
                        AlertType.Success,onApply
                    );
                }
                else if (wasHost)
                {
                    await ShowScreenDialogMessage(
                        "Music Control Has Been Transferred",
                        "The World Creator has joined the World and has automatically taken control Music Player",
                        AlertType.Warning,onApply
                    );
                }
             }
        }

        /// <summary>
        /// Hides the alert first, then opens the menu on the WorldPlaylist tab at 0.83 units,
        /// switches to the mouse cursor and locks the player camera.
        /// </summary>
        private async Task ShowMainMenuAndSwitchPanel(bool isHost)
        {
            if (_screenManager == null) return;

            // Close current alert popup
            await _screenManager.Hide<AlertDialogScreen>();

            // Show MainMenuScreen with WorldPlaylist tab (Music Share)
            var mainMenuScreenPrefab = await _screenManager.Show<MainMenuScreen>(false,
                new ScreenConfig()
                    .GetBuilder()
                    .WithScale(new Vector3(0.0006f, 0.0006f, 0.0006f))
                    .WithData(MainMenuScreen.MainMenuGlobalTab.WorldPlaylist)
                    .Build());

            _screenManager.DisplayUIFacingCamera(mainMenuScreenPrefab.gameObject, 0.83f);
            _screenManager.OnChangeMainMenuHandler();
            // Switch to the mouse cursor immediately
            if (_reticleManager != null)
            {
                _reticleManager.SetControlMode(ReticleManager.ControlMode.MouseCursor, false);
            }
            HardwareComponentReferences.Instance.lockCameraPlayer = true;
        }

        /// <summary>
        /// Returns as soon as the dialog is shown, not when the user answers; isClicked is shared
        /// with the OK callback and the timeout below.
        /// </summary>
        async Task<AlertDialogScreen> ShowScreenDialogMessage(string title, string message,
            AlertType alertType, Action onClickOk = null)
        {
            if (_screenManager == null) return null;

            var isClicked = false;
            var config = new AlertDialogScreenConfig
            {
                Type = alertType,
                Message = message,
                CustomTitle = title,
                OnClickOkButton = () =>
                {
                    isClicked = true;
                    // Clicking OK only sets the flag and runs the callback; closing the dialog is
                    // left to that callback.
                    onClickOk?.Invoke();
                }
            };
            var alertDialog = await _screenManager.Show<AlertDialogScreen>(false,
                new ScreenConfig().GetBuilder().WithData(config)
                    .WithScale(Vector3.one * 0.0008f).Build());
            DisplayUIFacingCameraLazy(alertDialog.gameObject, 1f);
            
            // After 10 seconds without an OK click, it hides the dialog and clears the scene
            // loader's loading flag.
            AutoHideDialogAfterTimeout().Forget();
            return alertDialog;
            async UniTask AutoHideDialogAfterTimeout()
            {
                await UniTask.Delay(TimeSpan.FromSeconds(10));
                if (!isClicked)
                {
                    await _screenManager.Hide<AlertDialogScreen>();
                    ClientSceneLoader.IsLoading = false;
                }
            }
        }
        
        
        /// <summary>
        /// The coroutine runs on this component, so it also stops if this component is disabled or
        /// destroyed.
        /// </summary>
        public void DisplayUIFacingCameraLazy(GameObject targetObject, float distance)
        {
            if (targetObject == null) return;
            StartCoroutine(LazyFollowRoutine(targetObject, distance));
        }
        
        /// <summary>
        /// Prefers Camera.main and falls back to the camera transform cached in Start.
        /// </summary>
        private IEnumerator LazyFollowRoutine(GameObject target, float distance)
        {
            Transform cameraTransform = _cameraTransform;
            if (Camera.main != null) cameraTransform = Camera.main.transform;
            if (cameraTransform == null || target == null) yield break;

            _screenManager.DisplayUIFacingCamera(target , distance);

            // Every 0.15 s it checks the angle between the camera's forward and the direction to
            // the target. Example: the user turns 45° away, which is over 30°, so the target
            // tweens back in front over 0.5 s.
            float refocusAngle = 30f; 
            float smoothTime = 0.5f;  

            while (target != null && target.activeInHierarchy)
            {
                Vector3 currentPos = cameraTransform.position;
                Vector3 camForward = cameraTransform.forward;
                Vector3 targetDir = (target.transform.position - currentPos).normalized;
                
                float angleDiff = Vector3.Angle(camForward, targetDir);
                if (angleDiff > refocusAngle)
                {
                    Vector3 targetPosition = currentPos + (camForward * distance);
                    // The target is levelled to camera height, without the 0.13 offset used in
                    // TestDisplayUIFacingCamera.
                    targetPosition.y = currentPos.y; 
                    Quaternion targetRotation = Quaternion.Euler(0, cameraTransform.eulerAngles.y, 0);
                    // Stops earlier tweens on the transform so a new recentre does not fight one
                    // still running.
                    target.transform.DOKill();
                    target.transform.DOMove(targetPosition, smoothTime).SetEase(Ease.OutCubic);
                    target.transform.DORotateQuaternion(targetRotation, smoothTime).SetEase(Ease.OutCubic);
                    // Waits for the tween to finish before checking the angle again, so one
                    // recentre is not restarted mid-move.
                    yield return new WaitForSeconds(smoothTime); 
                }
                yield return new WaitForSeconds(0.15f);
            }
        }
    }
}
