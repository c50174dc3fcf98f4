/*
 * Shows a floating notification icon with an unread-count badge. It renders in world space under
 * XR or in camera space on a flat display, and pressing it opens the main menu on its
 * notifications tab. Setup must run first, because it fixes the camera, the canvas mode and the
 * canvas group, wires the button and loads the first count. Settings changes, main-menu changes
 * and new-notification events each reload the unread count and pass it to UpdateNotificationCount,
 * which picks a timed fade sequence, a steady icon or hiding. While the icon is visible under XR,
 * LateUpdate eases it toward a spot ahead of the camera.
 */
using DG.Tweening;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Client.Notifications;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using RENLELOR.Features.MainMenu;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using XRSettings = UnityEngine.XR.XRSettings;
using Screen = TORREBEX.UI.Components.Screen;

namespace RENLELOR.Features.Notification
{
    /// <summary>
    /// The icon's visibility and clickability are driven through this CanvasGroup's alpha and
    /// blocksRaycasts.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class NotificationScreen : Screen
    {
        [Header("UI References")]
        [SerializeField] private Button _notificationButton;
        /// <summary>
        /// The parent object of this text is the badge, which is shown only while the count is
        /// above zero.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _notificationCountText;

        // Injected dependencies
        [Inject] protected NotificationDataManager _notificationDataManager;
        [Inject] private GlobalSettingsManager _globalSettingsManager;
        [Inject] private SoundsManager _soundsManager;

        // State variables
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Holds the running fade sequence so that a new trigger, a click or OnDisable can kill it
        /// before it changes alpha again.
        /// </summary>
        private Tween _lifecycleTween;
        private int _notificationCount;
        /// <summary>
        /// UI camera found in Setup; it is preferred over Camera.main for positioning.
        /// </summary>
        private Camera _uiCamera;
        /// <summary>
        /// Main menu screen last looked up from the screen manager; it is looked up again before
        /// each use.
        /// </summary>
        private MainMenuScreen _mainMenuScreenShowed;

        [Header("Timing Config")]
        [SerializeField] private float _fadeOutDuration = 1f;
        /// <summary>
        /// Fade-in and fade-out lengths in seconds for TriggerNotificationButton; the hold time
        /// between them comes from the notification settings.
        /// </summary>
        [SerializeField] private float _fadeInDuration = 0.2f;

        /// <summary>
        /// Placement relative to the camera: _zOffset units ahead and _xOffset units sideways
        /// (negative is the camera's left), eased over _smoothTime seconds.
        /// </summary>
        private float _zOffset = 1f;
        private float _xOffset = -0.05f;
        private float _smoothTime = 0.15f;
        /// <summary>
        /// SmoothDamp velocity carried across frames; it is zeroed whenever the icon is snapped
        /// into place.
        /// </summary>
        private Vector3 _positionVelocity;
        /// <summary>
        /// Rotation follows the camera only when it is off by more than this many degrees, or while
        /// the icon is still moving.
        /// </summary>
        private float _deadzoneAngle = 3f;

        /// <summary>
        /// Hover hook for outside callers; while the component is enabled, invoking it runs
        /// HandleNotificationButtonHover.
        /// </summary>
        public Action OnHoverButtonNotification;

        public override void Initialize()
        {
            UiTag = "NotificationHaptic";
            base.Initialize();
        }

        public async void Setup()
        {
            // The UI camera is the first child of the main camera transform; if that child has no
            // Camera, the canvas keeps its current world camera.
            _uiCamera = HardwareComponentReferences.Instance.MainCameraTransform.transform.GetChild(0).gameObject.GetComponent<Camera>();
            _canvasGroup = GetComponent<CanvasGroup>();

            var canvas = GetComponent<Canvas>();

            // Bind UI Camera if found
            if (_uiCamera != null)
            {
                canvas.worldCamera = _uiCamera;
            }

            // XR renders the canvas in world space at 0.0008 scale, so 1000 canvas pixels span 0.8
            // world units.
            if (IsVRMode())
            {
                // VR World Space setup
                canvas.renderMode = RenderMode.WorldSpace;
                this.transform.localScale = new Vector3(0.0008f, 0.0008f, 0.0008f);
            }
            else
            {
                // Flat screen camera-space setup
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                // Flat displays render 5 units in front of the camera. Scaling works from a
                // 1920x1080 reference with width and height weighted equally (0.5), and a
                // CanvasScaler is added if none exists.
                canvas.planeDistance = 5f;

                if (!TryGetComponent<CanvasScaler>(out var scaler))
                {
                    scaler = gameObject.AddComponent<CanvasScaler>();
                }

                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }

            _soundsManager.SetupAudioSource(AudioMixerType.NotificationSound, transform);

            // This listener is removed again in OnDisable.
            _notificationButton.onClick.AddListener(OnNotificationButtonNotification);

            // If the load throws, the exception is swallowed and the badge keeps its previous
            // value.
            try
            {
                await _notificationDataManager.LoadUnreadNotificationsAsyncCount();
                UpdateNotificationCount(_notificationDataManager.UnreadNotificationCount);
            }
            catch (Exception) { }
        }

        private async void OnNotificationButtonNotification()
        {
            await ShowMainMenuScreen();
        }

        /// <summary>
        /// Stops the fade and hides the icon at once, then opens the main menu on the notifications
        /// tab only when none is open; if a menu is already open, the click just hides the icon.
        /// </summary>
        private async Task ShowMainMenuScreen()
        {
            _lifecycleTween?.Kill();

            _canvasGroup.alpha = 0f;

            _canvasGroup.blocksRaycasts = false;
            // Check if main menu is already showing

            _mainMenuScreenShowed = _screenManager.GetScreen<MainMenuScreen>();

            if (_mainMenuScreenShowed == null)
            {
                var config = new ScreenConfig()
                            .GetBuilder()
                            .WithData(MainMenuScreen.MainMenuGlobalTab.Notification)
                            .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                            .Build();

                // The menu is shown at the same 0.0008 scale as the XR icon, then placed 1 unit in
                // front of the camera before it switches to notifications.
                var result = await _screenManager.Show<MainMenuScreen>(false, config);
                _mainMenuScreenShowed = result;

                _screenManager.DisplayUIFacingCamera(_mainMenuScreenShowed.gameObject, 1f);
                _mainMenuScreenShowed.OpenNotifications();
            }
        }

        private void OnEnable()
        {
            // Each of these four subscriptions is undone in OnDisable, so these events are ignored
            // while the icon is disabled.
            _globalSettingsManager.GetNotificationSettings().OnSettingsChanged += OnNotificationSettingsChanged;
            _screenManager.OnChangeMainMenu += OnDisableMainMenu;
            OnHoverButtonNotification += HandleNotificationButtonHover;
            _notificationDataManager.OnNotificationDataChanged += OnNewNotificationReceived;
        }

        /// <summary>
        /// Runs whenever the screen manager reports a main menu change, reloading the count so the
        /// badge matches the server.
        /// </summary>
        private async void OnDisableMainMenu()
        {
            try
            {
                var notificationSettings = _globalSettingsManager.GetNotificationSettings();
                await _notificationDataManager.LoadUnreadNotificationsAsyncCount();
                UpdateNotificationCount(_notificationDataManager.UnreadNotificationCount);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reloads the count so that a change to display or dropdown type takes effect at once,
        /// even when the count is unchanged.
        /// </summary>
        private async void OnNotificationSettingsChanged(NotificationSettings settings)
        {
            try
            {
                await _notificationDataManager.LoadUnreadNotificationsAsyncCount();
                UpdateNotificationCount(_notificationDataManager.UnreadNotificationCount);
            }
            catch (Exception) { }
        }

        private void OnDisable()
        {
            _globalSettingsManager.GetNotificationSettings().OnSettingsChanged -= OnNotificationSettingsChanged;
            _screenManager.OnChangeMainMenu -= OnDisableMainMenu;
            OnHoverButtonNotification -= HandleNotificationButtonHover;
            _notificationDataManager.OnNotificationDataChanged -= OnNewNotificationReceived;
            _notificationButton.onClick.RemoveListener(OnNotificationButtonNotification);

            _lifecycleTween?.Kill();
        }

        /// <summary>
        /// Skips the refresh while a main menu is open; otherwise it reloads and passes isPlaySound
        /// true, the only caller that does so.
        /// </summary>
        private async void OnNewNotificationReceived()
        {
            try
            {
                _mainMenuScreenShowed = _screenManager.GetScreen<MainMenuScreen>();
                if (_mainMenuScreenShowed == null)
                {
                    await _notificationDataManager.LoadUnreadNotificationsAsyncCount();
                    UpdateNotificationCount(_notificationDataManager.UnreadNotificationCount, true);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only dropdown type 0 replays the fade on hover, which restarts the hold time so the icon
        /// stays up while pointed at.
        /// </summary>
        public void HandleNotificationButtonHover()
        {
            if (_globalSettingsManager.GetNotificationSettings().NotificationDropdownType != 0) return;

            TriggerNotificationButton(_globalSettingsManager.GetNotificationSettings());
        }

        /// <summary>
        /// Badge text and badge visibility are updated first, whatever the settings; the icon
        /// itself then follows the settings below.
        /// </summary>
        public void UpdateNotificationCount(int count, bool isPlaySound = false)
        {
            _notificationCount = count;
            _notificationCountText.text = _notificationCount.ToString();
            _notificationCountText.gameObject.transform.parent.gameObject.SetActive(_notificationCount > 0);

            NotificationSettings notificationSettings = _globalSettingsManager.GetNotificationSettings();
            AccessibilitySettings accessibilitySettings = _globalSettingsManager.GetAccessibilitySettings();

            // Hides the icon and blocks input when notifications are off, the game is not
            // connected, the dropdown type is 2 or a main menu is open; haptics and sound are then
            // skipped too.
            if (!notificationSettings.DisplayNotifications ||
                !_clientRunner.IsGameConnnected() ||
                notificationSettings.NotificationDropdownType == 2 ||
                _screenManager.GetScreen<MainMenuScreen>() != null)
            {
                _canvasGroup.alpha = 0f;
                _canvasGroup.blocksRaycasts = false;
                return;
            }

            // A haptic impulse at the accessibility intensity fires on every update with unread
            // items, not only when a new notification arrives.
            if (accessibilitySettings.NotificationHapticEnabled && count > 0)
            {
                _hapticManager.SendHapticImpulseAll(accessibilitySettings.InteractionsHapticIntensity, 0.015f);
            }

            switch (notificationSettings.NotificationDropdownType)
            {
                // Type 0: the icon takes clicks only when there are unread items; a positive count
                // starts the fade sequence and zero hides it at once.
                case 0:
                    _canvasGroup.blocksRaycasts = _notificationCount > 0;
                    if (count > 0)
                    {
                        TriggerNotificationButton(notificationSettings);
                    }
                    else
                    {
                        _canvasGroup.alpha = 0f;
                    }
                    break;
                // Type 1: the icon stays clickable at the configured opacity and, under XR, is
                // snapped in front of the camera.
                case 1:
                    _canvasGroup.blocksRaycasts = true;
                    _canvasGroup.alpha = notificationSettings.IconOpacityNotification;
                    if (IsVRMode()) PositionFacingCamera();
                    break;
                case 2:
                    _canvasGroup.blocksRaycasts = false;
                    _canvasGroup.alpha = 0f;
                    break;
            }

            // Sound needs both unread items and the caller's flag.
            if (count > 0 && isPlaySound)
                _renderSoundController.PlaySoundUI(UISoundType.NotificationDropdown, AudioMixerType.NotificationSound);
        }

        /// <summary>
        /// Restarts the lifecycle: it kills any running sequence and snaps into place under XR. It
        /// then fades to IconOpacityNotification over _fadeInDuration, holds for
        /// TimeDisplayNotification seconds and fades out over _fadeOutDuration. With the default
        /// durations and a 3 second hold, the icon shows for about 4.2 seconds.
        /// </summary>
        public void TriggerNotificationButton(NotificationSettings notificationSettings)
        {
            _lifecycleTween?.Kill();

            if (IsVRMode()) PositionFacingCamera();

            Sequence sequence = DOTween.Sequence();
            sequence.Append(_canvasGroup.DOFade(notificationSettings.IconOpacityNotification, _fadeInDuration));
            sequence.AppendInterval(notificationSettings.TimeDisplayNotification);
            sequence.Append(_canvasGroup.DOFade(0f, _fadeOutDuration));

            _lifecycleTween = sequence;
        }

        /// <summary>
        /// XR mode is checked on each call from whether an XR device is active, so it can change
        /// while running.
        /// </summary>
        private bool IsVRMode() => XRSettings.isDeviceActive;

        private void LateUpdate()
        {
            // Runs only under XR, only after Setup has assigned the canvas group, and only while
            // the icon is visible (alpha above 0.01).
            if (!IsVRMode() || _canvasGroup == null || _canvasGroup.alpha <= 0.01f) return;

            Transform activeCamera = GetActiveCameraTransform();
            if (activeCamera == null) return;

            Vector3 rotatedOffset = activeCamera.forward * _zOffset + activeCamera.right * _xOffset;
            // The target sits on the horizontal plane at the camera's own height, _zOffset ahead
            // and _xOffset sideways; with the defaults, that is 1 unit forward and 0.05 units
            // left.
            Vector3 targetPosition = new Vector3(activeCamera.position.x + rotatedOffset.x, activeCamera.position.y, activeCamera.position.z + rotatedOffset.z);

            // Only the camera's yaw is used, so the icon stays upright when the head tilts.
            Quaternion targetRotation = Quaternion.Euler(0f, activeCamera.eulerAngles.y, 0f);

            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref _positionVelocity, _smoothTime);

            // The deadzone keeps small head turns from rotating the icon; a sqrMagnitude of 0.001
            // is a speed of about 0.032 units per second.
            if (Quaternion.Angle(transform.rotation, targetRotation) > _deadzoneAngle || _positionVelocity.sqrMagnitude > 0.001f)
            {
                // The rate is capped by clamping smoothTime at 0.05; at 0.15 it gives about 6.67
                // per second, or a slerp factor of roughly 0.11 per frame at 60 fps.
                float lerpStrength = 1f / Mathf.Max(_smoothTime, 0.05f);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * lerpStrength);
            }
        }

        /// <summary>
        /// Uses the same target as LateUpdate but applies it instantly; when no camera is found, it
        /// falls back to the screen manager's camera-facing placement at _zOffset.
        /// </summary>
        private void PositionFacingCamera()
        {
            Transform activeCamera = GetActiveCameraTransform();

            if (activeCamera != null)
            {
                Vector3 rotatedOffset = activeCamera.forward * _zOffset + activeCamera.right * _xOffset;
                transform.position = new Vector3(activeCamera.position.x + rotatedOffset.x, activeCamera.position.y, activeCamera.position.z + rotatedOffset.z);
                transform.rotation = Quaternion.Euler(0f, activeCamera.eulerAngles.y, 0f);

                // Reset so that SmoothDamp carries no old speed past the snap.
                _positionVelocity = Vector3.zero;
            }
            else if (_screenManager != null)
            {
                _screenManager.DisplayUIFacingCamera(gameObject, _zOffset);
                _positionVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Prefers the camera found in Setup, then Camera.main, and returns null if neither exists.
        /// </summary>
        private Transform GetActiveCameraTransform()
        {
            if (_uiCamera != null) return _uiCamera.transform;
            if (Camera.main != null) return Camera.main.transform;

            return null;
        }
    }
}
