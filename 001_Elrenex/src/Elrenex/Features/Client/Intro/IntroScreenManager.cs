/*
 * Gates the intro on a version check, then either plays a DOTween logo animation or goes straight
 * to the login screen, depending on Constant.GetActivePlayIntro. OnEnable runs CheckVersion first,
 * and only an OK status leads to CheckAndPlayIntro; any other result hides the intro object.
 * Showing login, whether at the end of the animation or directly, subscribes
 * OnTrackingOriginUpdated on every XRInputSubsystem, and OnDisable removes those handlers. When
 * the head device later reports the user present after a tracking-origin change, the intro is
 * hidden and login is shown again with a fade and the on-screen keyboard.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Elrenex.Features.CLIENT.Version;
using Elrenex.Shared.Utils;
using TORREBEX.UI;
using TORREBEX.UI.Features;
using TORREBEX.UI.Management;
using RENLELOR.Features.Login;
using RENLELOR.Features.Screens;
using UnityEngine;
using UnityEngine.XR;

namespace Elrenex.Features.Client.Intro
{
    public class IntroScreenManager : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteLogo;
        [SerializeField] private SpriteRenderer _spriteSologan;

        [SerializeField]
        private Transform _goIntro;

        [SerializeField] private UIController _uiController;
        [SerializeField] private ScreenManager _screenManager;
        [SerializeField] private VersionChecker versionChecker;

        /// <summary>
        /// Intro path: the intro object starts 18 units below its parent and rises to local y 3. It
        /// then settles at _introFinalPos while it shrinks.
        /// </summary>
        private readonly Vector3 _introStartPos = new Vector3(0, -18, 0);
        private readonly float _introEndPos = 3f;
        private readonly Vector3 _introFinalPos = new Vector3(0.07f, 2.82f, 0f);

        /// <summary>
        /// Local targets for the logo and slogan, on opposite sides of x = 0. Both slide there at
        /// the same time over _logoDuration.
        /// </summary>
        private readonly Vector3 _logoEndPos = new Vector3(-9.27f, 0, 0);
        private readonly Vector3 _sologanEndPos = new Vector3(4.08f, 0, 0);

        private const float _introDuration = 1.6f;
        private const float _logoDuration = 1f;

        /// <summary>
        /// Keeps the running tween sequence referenced. It is rebuilt on each call to StartIntro.
        /// </summary>
        private Sequence sequence;

        private bool isUserPresent;

        /// <summary>
        /// Unity does not await this async void method, so the version check can finish several
        /// frames after the object is enabled.
        /// </summary>
        private async void OnEnable()
        {
            bool versionOk = await CheckVersion();
            if (!versionOk)
            {
                // Any non-OK version result, including a missing checker, leaves the intro hidden
                // and never reaches login here. The alert raised inside CheckVersion is what the
                // user sees.
                _goIntro.gameObject.SetActive(false);
                return;
            }

            CheckAndPlayIntro();
        }

        private void OnDisable()
        {
            // Unhook our callback
            List<XRInputSubsystem> subsystems = new List<XRInputSubsystem>();
            // Removes the handlers added in ShowLoginScreen, so showing login again after
            // re-enabling does not add a second copy to each subsystem.
            SubsystemManager.GetInstances<XRInputSubsystem>(subsystems);

            foreach (var subsystem in subsystems)
            {
                subsystem.trackingOriginUpdated -= OnTrackingOriginUpdated;
            }
        }

        private void CheckAndPlayIntro()
        {
            if (Constant.GetActivePlayIntro())
            {
                // Play intro
                Debug.LogWarning("START INTRO");
                StartIntro();
            }
            else
            {
                // Show login
                Debug.LogWarning("ShowLoginScreen");
                ShowLoginScreen();
            }
        }

        private void OnTrackingOriginUpdated(XRInputSubsystem subsystem)
        {
            InputDevice hmdDevice = InputDevices.GetDeviceAtXRNode(XRNode.Head);
            // Ignores the event when the head device does not support userPresence or reports no
            // user.
            if (hmdDevice.TryGetFeatureValue(CommonUsages.userPresence, out bool curIsUserPresent))
            {
                if (curIsUserPresent)
                {
                    Debug.LogWarning("CheckStopApp: OnTrackingOriginUpdated");
                    ShowLoginScreenWhenLostFocus();
                }
            }
        }

        /// <summary>
        /// Timeline: wait 0.4 s, rise to y 3 over 1.6 s, pause 1.3 s, slide the logo and slogan
        /// together over 1 s, pause 0.6 s, then shrink to scale 0.111 while moving to
        /// _introFinalPos over 1 s. ShowLoginScreen therefore fires about 5.9 s after StartIntro
        /// begins.
        /// </summary>
        private async void StartIntro()
        {
            _goIntro.gameObject.SetActive(true);
            await Task.Delay(400);

            // Set after the delay, so for those 400 ms the intro is visible wherever it was last
            // placed.
            _goIntro.localPosition = _introStartPos;
            float delayLogo = 1.3f;

            sequence = DOTween.Sequence();
            // OnUpdate keeps this whole object facing the camera on every update while the
            // sequence runs.
            sequence
                .Append(_goIntro.DOLocalMoveY(_introEndPos, _introDuration))
                .AppendInterval(delayLogo)
                .Append(_spriteLogo.transform.DOLocalMove(_logoEndPos, _logoDuration))
                .SetEase(Ease.Flash)
                .Join(_spriteSologan.transform.DOLocalMove(_sologanEndPos, _logoDuration)
                    .SetEase(Ease.Flash))
                .AppendInterval(0.6f)
                .Append(_goIntro.DOLocalMoveY(_introEndPos, 1))
                .Join(_goIntro.DOScale(Vector3.one * 0.111f, 1))
                .Join(_goIntro.DOLocalMove(_introFinalPos, 1))
                .AppendCallback(ShowLoginScreen)
                .OnUpdate(() => { _screenManager.DisplayUIFacingCamera(gameObject, 1); });
        }


        private void OnApplicationFocus(bool hasFocus)
        {
            // Acts only when focus is regained. It switches each input subsystem to floor-relative
            // tracking and recenters it, ignoring whether either call succeeds.
            if (!hasFocus)
                return;

            List<XRInputSubsystem> subsystems = new List<XRInputSubsystem>();
            SubsystemManager.GetInstances<XRInputSubsystem>(subsystems);

            foreach (var subsystem in subsystems)
            {
                subsystem.TrySetTrackingOriginMode(TrackingOriginModeFlags.Floor);
                subsystem.TryRecenter();
            }
        }


        /// <summary>
        /// Reached either from the end of the intro sequence or directly from CheckAndPlayIntro.
        /// The login screen is created under this transform and turned to the camera, and only then
        /// is presence tracking hooked up.
        /// </summary>
        private async void ShowLoginScreen()
        {
            var loginScreen = await _uiController.ShowLoginWithLogo(transform);
            _screenManager.DisplayUIFacingCamera(gameObject, 1);

            // Set callback
            List<XRInputSubsystem> subsystems = new List<XRInputSubsystem>();
            SubsystemManager.GetInstances<XRInputSubsystem>(subsystems);

            foreach (var subsystem in subsystems)
            {
                subsystem.trackingOriginUpdated += OnTrackingOriginUpdated;
            }

            Debug.LogWarning("Show login and start listen OnTrackingOriginUpdated");
            // Short wait before the logo is enabled on the login panel. The intro object is hidden
            // one second after the logo appears.
            await Task.Delay(30);
            loginScreen.GetComponentInChildren<UILoginPanelController>().EnableLogo(true);
            await Task.Delay(1000);
            _goIntro.gameObject.SetActive(false);
        }

        private async void ShowLoginScreenWhenLostFocus()
        {
            // Unity's overloaded null check is also true for a destroyed transform, so the handler
            // stops here once the intro object is gone.
            if (_goIntro == null)
                return;

            _goIntro.gameObject.SetActive(false);

            var loginScreen = await _uiController.ShowLoginWithFade(1f);
            var screenObj = loginScreen.GetComponentInChildren<UILoginPanelController>();
            screenObj.EnableLogo(true);

            // Turns the panel's parent toward the camera, not this GameObject as ShowLoginScreen
            // does, then brings up the keyboard.
            _screenManager.DisplayUIFacingCamera(screenObj.transform.parent.gameObject, 1);
            _screenManager.ShowKeyboardScreenFacing();
        }

        /// <summary>
        /// A missing checker, or any status outside the four handled cases, yields false.
        /// FAIL_TO_READ and NEED_UPDATE show the same update prompt, while MAINTENANCE shows the
        /// message returned with the status.
        /// </summary>
        private async Task<bool> CheckVersion()
        {
            if (versionChecker != null)
            {
                var (status, additionalMessage) = await versionChecker.CheckVersion();
                switch (status)
                {
                    case VersionCheckerStatus.FAIL_TO_READ:
                        // The task from ShowAlertDialog is not awaited, so false is returned
                        // without waiting for the dialog to appear.
                        ShowAlertDialog("Version mismatch", "Please update to latest version !");
                        return false;
                    case VersionCheckerStatus.NEED_UPDATE:
                        ShowAlertDialog("Version mismatch", "Please update to latest version !");
                        return false;
                    case VersionCheckerStatus.MAINTENANCE:
                        ShowAlertDialog("Maintaining", additionalMessage);
                        return false;
                    case VersionCheckerStatus.OK:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds an error alert with the given title and message and a no-op OK handler, scaled by
        /// 0.0008. It shows the alert, turns it to the camera and returns the screen.
        /// </summary>
        private async Task<AlertDialogScreen> ShowAlertDialog(string title, string message)
        {
            var config = new AlertDialogScreenConfig
            {
                Type = AlertType.Error,
                Message = message,
                CustomTitle = title,
                OnClickOkButton = () => { }
            };

            var configAlert = new ScreenConfig()
                .GetBuilder()
                .WithData(config)
                .WithScale(Vector3.one * 0.0008f)
                .Build();

            var screen = await _screenManager.Show<AlertDialogScreen>(false, configAlert);
            _screenManager.DisplayUIFacingCamera(screen.gameObject, 1);
            return screen;
        }
    }
}
