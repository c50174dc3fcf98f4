/*
 * Turns controller buttons and the Escape key into UI actions: opening and closing the main menu
 * screen, toggling a radial joystick menu, and tracking whether input is allowed. Awake decides
 * the platform once, and OnEnable binds the VR actions only when that platform is VR. On Editor
 * and Standalone PC, Update polls Escape instead. Every input path first passes CanProcessInput.
 * Escape has its own gate: it is turned off when a download cycle starts and turned back on one
 * second after OnLoadedAll fires. ShowMainMenuScreen acts as a toggle and is guarded so that only
 * one show or hide runs at a time.
 */
using Gilzoide.UpdateManager;
using RENLELOR.Features.MainMenu;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.SceneLoader;
using Elrenex.Features.Client.JoyStick;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.DataStorage;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using System;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using VContainer;

namespace Elrenex.Features.Client.Managers
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class InputDevicesButtonManager : MonoBehaviour
    {
        public static Action<bool> OnActionLeftHandPrimaryClick;

        /// <summary>
        /// These three actions are subscribed and enabled only when the platform is VR; on other
        /// platforms they stay unbound.
        /// </summary>
        [SerializeField] private InputActionReference _leftHandPrimaryInput;
        [SerializeField] private InputActionReference _leftHandSecondInput;
        [SerializeField] private InputActionReference _rightHandSecondInput;

        [SerializeField] private RoomSelectPopupManager _ChangeRoomPanelPrefab;
        [SerializeField] private GameObject _handMenuCanvasPrefab;
        [SerializeField] private GameObject _radialMenu;
        public GameObject mainMenuGameObject;
        private MainMenuScreen _mainMenuScreenShowed;
        private RoomSelectPopupManager _gobChangeRoomPanel;

        /// <summary>
        /// Shared by both VR buttons: the left primary press flips it, and EnableJoystickMenuPanel
        /// sets it to the opposite of the state it just applied, so it picks what the next
        /// right-hand press does.
        /// </summary>
        private bool _isPrimaryButtonPress = true;
        private bool _isSecondButtonPress = true;
        private GameObject _handMenuPanel;
        private UIRadialMenuController _uiJoystickMenu;
        private JoystickMenuType _lastJoytickMenu;

        [Inject] private ClientRunner _clientRunner;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private ScreenManager _screenManager;
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        [Inject] private ReticleManager _reticleManager;

        [Header("=== Input Platform Settings ===")]
        [Tooltip("Nếu để Auto thì sẽ tự detect. Nếu chọn platform khác thì sẽ dùng platform đó (dùng để test).")]
        [SerializeField] private InputPlatform _platformOverride = InputPlatform.Auto;

        private InputPlatform _currentPlatform;

        private bool _mainMenuScreenTransitionInProgress;
        /// <summary>
        /// False while a download cycle is under way and until one second after OnLoadedAll; Escape
        /// is ignored while it is false.
        /// </summary>
        private bool _canUseEscAfterLoadedAll;
        private const float EscMainMenuCooldownSeconds = 0.45f;
        /// <summary>
        /// Starts at negative infinity so the first Escape press always clears the cooldown check.
        /// </summary>
        private float _lastEscMainMenuHandledUnscaledTime = float.NegativeInfinity;
        /// <summary>
        /// Makes sure only the first sub-100 percent update of a cycle turns Escape off; reaching
        /// 100 resets it for the next cycle.
        /// </summary>
        private bool _isLoadingCycleStarted;

        /// <summary>
        /// Escape is checked in the order: platform, general input gate, loaded-all gate,
        /// transition in progress, then cooldown. Only a press that passes all of them is stamped
        /// and toggles the menu.
        /// </summary>
        private void Update()
        {
            // Chỉ xử lý ESC trên Editor và Standalone PC
            if (_currentPlatform != InputPlatform.Editor && _currentPlatform != InputPlatform.StandalonePC)
                return;

            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (!CanProcessInput())
                    return;

                if (!_canUseEscAfterLoadedAll)
                    return;

                if (_mainMenuScreenTransitionInProgress)
                    return;

                // Uses unscaled time so the cooldown still runs when timeScale is 0. Example:
                // handled at 10.00 s, a press at 10.30 s gives 0.30 < 0.45 and is dropped, while a
                // press at 10.50 s is accepted.
                if (Time.unscaledTime - _lastEscMainMenuHandledUnscaledTime < EscMainMenuCooldownSeconds)
                    return;

                _lastEscMainMenuHandledUnscaledTime = Time.unscaledTime;
                OnEnableMainMenuPanel();
            }
        }

        /// <summary>
        /// Reads _currentPlatform, which Awake sets, and Unity runs Awake before the first
        /// OnEnable.
        /// </summary>
        private void OnEnable()
        {
            ProcessingManagerForComponent.OnLoadedAll += OnLoadedAll;
            ProcessingManager.OnUpdateDownloadPercent += OnDownloadPercentUpdated;
            if (_currentPlatform == InputPlatform.VR)
            {
                _leftHandPrimaryInput.action.started += OnLeftPrimaryButtonPressed_VR;
                _leftHandPrimaryInput.action.Enable();
                _leftHandSecondInput.action.started += OnLeftSecondButtonClick_VR;
                _leftHandSecondInput.action.Enable();
                _rightHandSecondInput.action.started += OnRightHandButtonPressed_VR;
                _rightHandSecondInput.action.Enable();
            }
        }


        /// <summary>
        /// Flips _isPrimaryButtonPress after each allowed press, which also changes whether the
        /// next right-hand press opens or closes the joystick menu.
        /// </summary>
        private void OnLeftPrimaryButtonPressed_VR(InputAction.CallbackContext context)
        {
            if (!CanProcessInput())
                return;

            OnEnableDasboardDJPanel(_isPrimaryButtonPress);
            _isPrimaryButtonPress = !_isPrimaryButtonPress;
        }
        private void OnLeftSecondButtonClick_VR(InputAction.CallbackContext context)
        {
            if (!CanProcessInput())
                return;

            OnEnableMainMenuPanel();
        }
        /// <summary>
        /// Opens or closes according to the shared flag. Example: the flag starts true, so the
        /// first press opens the menu and sets the flag to false, and the next press closes it and
        /// sets the flag back to true.
        /// </summary>
        private void OnRightHandButtonPressed_VR(InputAction.CallbackContext context)
        {
            if (!CanProcessInput())
                return;

            EnableJoystickMenuPanel(_isPrimaryButtonPress);
        }
        /// <summary>
        /// Input counts only when the game is connected or the user is in their home, and no scene
        /// load is running.
        /// </summary>
        private bool CanProcessInput()
        {
            return (_clientRunner.IsGameConnnected() || _clientDataStorage.IsInUserHome)
                   && !ClientSceneLoader.IsLoading;
        }

        private void OnEnableDasboardDJPanel(bool isActive)
        {
        }

        private void Awake()
        {
            _currentPlatform = GetCurrentPlatform();
            // If setup already finished before this component woke, Escape is usable at once
            // instead of waiting for an OnLoadedAll that may already have fired.
            _canUseEscAfterLoadedAll = _processingManagerForComponent != null && _processingManagerForComponent.SetupCompleted;
        }

        /// <summary>
        /// Waits 1000 ms before allowing Escape. Any exception from the delay is swallowed, and in
        /// that case the flag stays false.
        /// </summary>
        private async void OnLoadedAll()
        {
            try
            {
                await Task.Delay(1000);
                _canUseEscAfterLoadedAll = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unparseable strings are ignored. Example: "42.5" parses to 42.5, which is below 100, so
        /// the cycle starts and Escape turns off; a later "60" returns early; "100" ends the cycle
        /// but does not turn Escape back on.
        /// </summary>
        private void OnDownloadPercentUpdated(string percent)
        {
            if (!float.TryParse(percent, NumberStyles.Float, CultureInfo.InvariantCulture, out var progress))
                return;

            if (progress < 100f)
            {
                if (_isLoadingCycleStarted)
                    return;

                _isLoadingCycleStarted = true;
                _canUseEscAfterLoadedAll = false;
                return;
            }

            _isLoadingCycleStarted = false;
        }

        /// <summary>
        /// A non-Auto override wins. Otherwise VR is chosen only when XR is enabled and a device is
        /// active, and anything else is treated as Standalone PC.
        /// </summary>
        private InputPlatform GetCurrentPlatform()
        {
            if (_platformOverride != InputPlatform.Auto)
                return _platformOverride;

            // Auto detect
            if (XRSettings.enabled && XRSettings.isDeviceActive)
            {
                return InputPlatform.VR;
            }
            else
            {
                return InputPlatform.StandalonePC;
            }
        }

        /// <summary>
        /// Set platform manually (dùng để test)
        /// </summary>
        public void SetInputPlatform(InputPlatform platform)
        {
            // Update reads _currentPlatform every frame, so Escape handling follows the new value
            // at once; VR action bindings change only on the next enable or disable.
            _platformOverride = platform;
            _currentPlatform = platform;
            Debug.Log($"Input platform manually changed to: {platform}");
        }

        /// <summary>
        /// Unsubscribes from the same static events so a disabled or destroyed instance is no
        /// longer called. The VR branch depends on _currentPlatform matching what it was in
        /// OnEnable.
        /// </summary>
        private void OnDisable()
        {
            ProcessingManagerForComponent.OnLoadedAll -= OnLoadedAll;
            ProcessingManager.OnUpdateDownloadPercent -= OnDownloadPercentUpdated;
            if (_currentPlatform == InputPlatform.VR)
            {
                _leftHandPrimaryInput.action.started -= OnLeftPrimaryButtonPressed_VR;
                _leftHandSecondInput.action.started -= OnLeftSecondButtonClick_VR;
                _rightHandSecondInput.action.started -= OnRightHandButtonPressed_VR;

                _leftHandPrimaryInput.action.Disable();
                _leftHandSecondInput.action.Disable();
                _rightHandSecondInput.action.Disable();
            }
        }
        /// <summary>
        /// When hiding, destroys the main menu object if one is assigned, then sets the hand menu
        /// canvas active state to match isActive.
        /// </summary>
        private void ActiveHandMenuPanel(bool isActive)
        {
            LogHelper.Log($"isActive = {isActive}");
            if (!isActive)
                if (mainMenuGameObject != null)
                    Destroy(mainMenuGameObject);
            _handMenuCanvasPrefab.SetActive(isActive);
        }
        public void OnEnableMainMenuPanel()
        {
            ShowMainMenuScreen();
        }

        /// <summary>
        /// Works as a toggle: if a MainMenuScreen already exists, it is hidden; otherwise one is
        /// shown. The hide path restores the reticle and unlocks the player camera, and the show
        /// path switches to the mouse cursor and locks the camera.
        /// </summary>
        private async void ShowMainMenuScreen()
        {
            if (_mainMenuScreenTransitionInProgress)
                return;

            _mainMenuScreenTransitionInProgress = true;
            try
            {
                var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                if (mainMenuScreen != null)
                {
                    await _screenManager.Hide<MainMenuScreen>();
                    _mainMenuScreenShowed = null;
                    _screenManager.OnChangeMainMenuHandler();
                    _reticleManager.SetControlMode(ReticleManager.ControlMode.Reticle, true);
                    HardwareComponentReferences.Instance.lockCameraPlayer = false;
                    return;
                }

                // The screen is built at 0.0006 scale on every axis and is then placed facing the
                // camera by DisplayUIFacingCamera.
                var screenConfig = new TORREBEX.UI.ScreenConfig().GetBuilder()
                    .WithData("MainMenuScreen Opened!")
                    .WithScale(new Vector3(0.0006f, 0.0006f, 0.0006f))
                    .Build();

                var mainMenuInstance = await _screenManager.Show<MainMenuScreen>(false, screenConfig);
                _mainMenuScreenShowed = mainMenuInstance;
                _screenManager.DisplayUIFacingCamera(_mainMenuScreenShowed.gameObject, 0.83f);
                _screenManager.OnChangeMainMenuHandler();
                _reticleManager.SetControlMode(ReticleManager.ControlMode.MouseCursor, true);
                HardwareComponentReferences.Instance.lockCameraPlayer = true;

            }
            finally
            {
                // Clearing the flag in finally keeps a failed show or hide from blocking every
                // later toggle.
                _mainMenuScreenTransitionInProgress = false;
            }
        }
        /// <summary>
        /// Blocks the player's controller input while the radial menu is open and frees it again on
        /// close. Closing sets _isPrimaryButtonPress to true, so the next right-hand press reopens
        /// the menu.
        /// </summary>
        public void EnableJoystickMenuPanel(bool isActive)
        {
            _isPrimaryButtonPress = !isActive;
            _clientRunner.BlockPlayerInputFromController(isActive);
            _radialMenu.SetActive(isActive);
            if (isActive)
            {
                _uiJoystickMenu = _radialMenu.GetComponent<UIRadialMenuController>();
                // Restores the last chosen menu type, records each new choice through
                // GetLastJoystickMenuType, and lets the menu close itself through
                // DisableJoystickMenuPanel.
                _uiJoystickMenu.Setup(_lastJoytickMenu, GetLastJoystickMenuType, DisableJoystickMenuPanel, this);
            }
        }
        private void DisableJoystickMenuPanel()
        {
            EnableJoystickMenuPanel(false);
        }
        private void GetLastJoystickMenuType(JoystickMenuType joystickMenuType)
        {
            _lastJoytickMenu = joystickMenuType;
        }
        /// <summary>
        /// Destroys any existing panel before instantiating a new one under this transform, so at
        /// most one instance exists at a time.
        /// </summary>
        private void ActiveChangeRoomPanel(bool isActive)
        {
            if (_gobChangeRoomPanel != null)
                Destroy(_gobChangeRoomPanel.gameObject);
            _gobChangeRoomPanel = Instantiate(_ChangeRoomPanelPrefab, transform);

        }
    }
}
