/*
 * Drives a connection-status panel from static events raised by NetworkConnectivityChecker,
 * ClientRunner and JoinWorldRequester, subscribed in OnEnable and released in OnDisable. A lost
 * connection shows the panel with a countdown that Update refreshes each frame. Each escalation
 * state swaps the text, and the three redirect states wait a few seconds before logging out to
 * sign-in, rejoining the latest world or loading the user home. All pending waits share
 * _ctsLogout, so a reconnect, a newer escalation or a manual redirect cancels them. The panel
 * stays hidden in the login scene and on the way back to it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Ioc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VContainer;

namespace Elrenex.Core.Networking.Checker
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NetworkConnectivityUIController : MonoBehaviour
    {
        /// <summary>
        /// Visibility is its alpha, raycast blocking and interactability together, all set by
        /// ForceShowPanel.
        /// </summary>
        [SerializeField] CanvasGroup panel;

        /// <summary>
        /// AssignText uses each of these strings both as the displayed text and as the localization
        /// key when the text object has a LocalizedTextMeshPro.
        /// </summary>
        [Header("Messages")]
        [TextArea]
        public string lostMsg = "Connection Lost";
        [TextArea]
        public string lostSubMsg = "Trying to reconnect...";
        [TextArea]
        public string stillTryingSubMsg = "Still trying to reconnect...\nThis might take longer than usual";
        [TextArea]
        public string failMsg = "Fail to reconnect";
        [TextArea]
        public string failMsgConnect = "Fail to connect";
        [TextArea]
        public string failSubMsg = "Redirecting to Sign In...";
        [TextArea]
        public string failSubMsgFusion = "Reconnecting ...";
        [TextArea]
        public string failSubMsgUserHome = "Redirecting to User Home...";

        [SerializeField] TMP_Text titleText;
        [SerializeField] TMP_Text messageText;
        [SerializeField] TMP_Text countdownText;
        [SerializeField] Button returnToSignInButton;
        [SerializeField] Button returnToUserHomeButton;
        [SerializeField] TORREBEX.UI.Management.ScreenManager _screenManager;

        [Inject] private Elrenex.Features.Client.Runner.ClientRunner _clientRunner;
        [Inject] private Elrenex.Features.Client.Runner.JoinWorldRequester _joinWorldRequester;
        [Inject] private Elrenex._App.Core.Shared.USER_HOME.Scripts.UserHomeLoader _userHomeLoader;

        /// <summary>
        /// One source shared by every pending redirect delay; HandleEscalation cancels the previous
        /// one and creates a fresh one, while the other handlers only cancel it.
        /// </summary>
        private CancellationTokenSource _ctsLogout = new CancellationTokenSource();
        /// <summary>
        /// Either this flag or _isReturningToSignIn makes both show methods refuse to show the
        /// panel; _isReturningToSignIn is cleared only when the login scene loads.
        /// </summary>
        private bool _isInLoginScene = false;
        private bool _isShowing;
        private bool _isReturningToSignIn;
        /// <summary>
        /// Last escalation received; it selects the countdown formula and which return button is
        /// shown.
        /// </summary>
        private NetworkConnectivityChecker.EscalationState _currentState;
        /// <summary>
        /// Unscaled time at which a redirect state started, the base of its 3- or 5-second
        /// countdown.
        /// </summary>
        private float _redirectStart;

        void Awake()
        {
            ShowPanel(false);
        }

        void OnEnable()
        {
            SceneManager.sceneLoaded += OnNewSceneLoaded;
            NetworkConnectivityChecker.OnConnectionLost += HandleLost;
            NetworkConnectivityChecker.OnReconnected += HandleReconnected;
            NetworkConnectivityChecker.OnRetryTick += HandleRetryTick;
            NetworkConnectivityChecker.OnEscalateState += HandleEscalation;
            Elrenex.Features.Client.Runner.ClientRunner.OnConnectedFailed += OnConnectToFusionFailed;
            Elrenex.Features.Client.Runner.ClientRunner.OnConnected       += HandleFusionConnected;
            Elrenex.Features.Client.Runner.JoinWorldRequester.OnJoinWorldTimedOut += OnConnectToFusionFailed;

            if (returnToSignInButton != null)
                returnToSignInButton.onClick.AddListener(OnReturnButtonClicked);

            if (returnToUserHomeButton != null)
                returnToUserHomeButton.onClick.AddListener(GoToUserHome);
        }

        void HandleFusionConnected()
        {
            _ctsLogout?.Cancel();
            ShowPanel(false);
        }

        /// <summary>
        /// Ignored while the device reports no internet at all. Otherwise the panel is shown
        /// without new text, and LastDisconnectStart is reset so the disconnect countdown measures
        /// from now.
        /// </summary>
        void OnConnectToFusionFailed()
        {
			if (Application.internetReachability == NetworkReachability.NotReachable)
				return;

            ForceShowPanel(true);
            NetworkConnectivityChecker.LastDisconnectStart = Time.unscaledTime;
        }

        void OnNewSceneLoaded(Scene loadedScene, LoadSceneMode a)
        {
            // Any other scene just clears _isInLoginScene; arriving at the login scene also ends
            // the return-to-sign-in block and hides the panel.
            _isInLoginScene = loadedScene.buildIndex == (int)Elrenex.Core.Fusion.SceneLoader.SceneType.LOGIN;

            if (_isInLoginScene)
            {
                _isReturningToSignIn = false;
                ShowPanel(false);
            }
        }

        void OnDisable()
        {
            SceneManager.sceneLoaded -= OnNewSceneLoaded;
            NetworkConnectivityChecker.OnConnectionLost -= HandleLost;
            NetworkConnectivityChecker.OnReconnected -= HandleReconnected;
            NetworkConnectivityChecker.OnRetryTick -= HandleRetryTick;
            NetworkConnectivityChecker.OnEscalateState -= HandleEscalation;
            Elrenex.Features.Client.Runner.ClientRunner.OnConnectedFailed -= OnConnectToFusionFailed;
            Elrenex.Features.Client.Runner.ClientRunner.OnConnected       -= HandleFusionConnected;
            Elrenex.Features.Client.Runner.JoinWorldRequester.OnJoinWorldTimedOut -= OnConnectToFusionFailed;

            if (returnToSignInButton != null)
                returnToSignInButton.onClick.RemoveListener(OnReturnButtonClicked);

            if (returnToUserHomeButton != null)
                returnToUserHomeButton.onClick.RemoveListener(GoToUserHome);
        }

        void Update()
        {
            if (!_isShowing)
                return;

            UpdateCountdownDisplay();

            // Repositioning runs every frame while shown and is skipped when no screen manager is
            // assigned.
            if(_screenManager != null)
                _screenManager.DisplayUIFacingCamera(gameObject, .63f);
        }

        /// <summary>
        /// Shows the first-stage message and refreshes the countdown at once rather than waiting
        /// for the next Update.
        /// </summary>
        void HandleLost()
        {
            ShowPanel(true);
            AssignText(lostMsg, lostSubMsg);
            SetReturnButtonVisible(true);
            SetCountdownActive(true);
            UpdateCountdownDisplay();
        }

        void HandleReconnected()
        {
            _ctsLogout?.Cancel();
            ShowPanel(false);
        }

        void HandleRetryTick()
        {
            if (!_isShowing)
                return;

            UpdateCountdownDisplay();
        }

        /// <summary>
        /// async void lets the event start a delayed redirect without blocking; a cancelled delay
        /// throws OperationCanceledException, which each case swallows so nothing further runs.
        /// </summary>
        async void HandleEscalation(NetworkConnectivityChecker.EscalationState state)
        {
            // The pending delay is cancelled first so an older stage cannot redirect after a newer
            // one arrives; _currentState is set before the switch because SetReturnButtonVisible
            // and UpdateCountdownDisplay read it.
            _ctsLogout?.Cancel();
            _currentState = state;
            _ctsLogout = new CancellationTokenSource();

            // No case calls ShowPanel; each changes the text and buttons of the panel in whatever
            // visibility it already has.
            switch (state)
            {
                case NetworkConnectivityChecker.EscalationState.Lost_0s:
                    AssignText(lostMsg, lostSubMsg);
                    SetReturnButtonVisible(true);
                    SetCountdownActive(true);
                    break;

                case NetworkConnectivityChecker.EscalationState.StillTrying_20s:
                    AssignText(lostMsg, stillTryingSubMsg);
                    SetReturnButtonVisible(true);
                    SetCountdownActive(true);
                    break;

                case NetworkConnectivityChecker.EscalationState.FinalRedirect_80s:
                {
                    AssignText(failMsg, failSubMsg);
                    SetReturnButtonVisible(true);
                    SetCountdownActive(true);
                    _redirectStart = Time.unscaledTime;
                    UpdateCountdownDisplay();
                    try
                    {
                        // Sign-in redirect after 3 seconds unless a reconnect, another escalation
                        // or a button cancels it first.
                        await Task.Delay(3000, _ctsLogout.Token);
                        GoToSignIn();
                    }
                    catch (OperationCanceledException) { }
                }
                break;

                case NetworkConnectivityChecker.EscalationState.FusionJoinFailed_5s:
                {
                    AssignText(failMsgConnect, failSubMsgFusion);
                    SetCountdownActive(true);
                    SetReturnButtonVisible(true);
                    _redirectStart = Time.unscaledTime;
                    UpdateCountdownDisplay();
                    try
                    {
                        // Five-second wait, matching the 5 used in UpdateCountdownDisplay, before
                        // asking for the latest world again.
                        await Task.Delay(5000, _ctsLogout.Token);
                        _joinWorldRequester.RejoinLatestWorld();
                    }
                    catch (OperationCanceledException) { }
                }
                break;

                case NetworkConnectivityChecker.EscalationState.FailedToReconnectBackToUserHome:
                {
                    AssignText(failMsg, failSubMsgUserHome);
                    SetReturnButtonVisible(true);
                    SetCountdownActive(true);
                    _redirectStart = Time.unscaledTime;
                    UpdateCountdownDisplay();
                    try
                    {
                        await Task.Delay(3000, _ctsLogout.Token);
                        GoToUserHome();
                    }
                    catch (OperationCanceledException) { }
                }
                break;
            }
        }

        /// <summary>
        /// Picks one of three countdowns from _currentState. In the rejoin state it counts 5 down
        /// from _redirectStart: 1.2 s in gives ceil(3.8) = 4. In the two 3-second redirect states,
        /// 2.5 s in gives ceil(0.5) = 1. Otherwise it measures from LastDisconnectStart and leaves
        /// the text untouched when that is negative.
        /// </summary>
        void UpdateCountdownDisplay()
        {
            if (countdownText == null)
                return;

            if (_currentState == NetworkConnectivityChecker.EscalationState.FusionJoinFailed_5s)
            {
                float rd = Time.unscaledTime - _redirectStart;
                int remainRd = Mathf.Clamp(Mathf.CeilToInt(5f - rd), 0, 5);
                countdownText.text = remainRd.ToString();
                return;
            }

            if (_currentState == NetworkConnectivityChecker.EscalationState.FinalRedirect_80s
                || _currentState == NetworkConnectivityChecker.EscalationState.FailedToReconnectBackToUserHome)
            {
                float rd = Time.unscaledTime - _redirectStart;
                int remainRd = Mathf.Clamp(Mathf.CeilToInt(3f - rd), 0, 3);
                countdownText.text = remainRd.ToString();
                return;
            }

            float start = NetworkConnectivityChecker.LastDisconnectStart;
            if (start < 0f)
                return;

            float elapsed = Time.unscaledTime - start;

            // The first 20 s count toward the still-trying stage: 7.3 s elapsed shows ceil(12.7) =
            // 13. From 20 s to 80 s it counts the 60 s to the final redirect: 35 s elapsed shows
            // 60 - 15 = 45. At 80 s or later the countdown is hidden.
            if (elapsed < 20f)
            {
                int remain = Mathf.Clamp(Mathf.CeilToInt(20f - elapsed), 0, 20);
                countdownText.text = remain.ToString();
            }
            else if (elapsed < 80f)
            {
                float secAfter20 = elapsed - 20f;
                int remain = Mathf.Clamp(Mathf.CeilToInt(60f - secAfter20), 0, 60);
                countdownText.text = remain.ToString();
            }
            else
            {
                if (Mathf.Approximately(elapsed, 80f))
                    Debug.LogError("More 80s");
                SetCountdownActive(false);
            }
        }

        /// <summary>
        /// A show request becomes a hide while either block flag is set, and nothing happens when
        /// no panel is assigned.
        /// </summary>
        void ShowPanel(bool show)
        {
            if(_isInLoginScene || _isReturningToSignIn)
                show = false;

            if (panel == null)
                return;

            ForceShowPanel(show);
        }

        /// <summary>
        /// Refuses only a show request while blocked; a hide always goes through.
        /// </summary>
        void ForceShowPanel(bool show)
        {
            if (show)
            {
                if(_isInLoginScene || _isReturningToSignIn)
                    return;
            }

            _isShowing = show;
            panel.alpha = show ? 1f : 0f;
            panel.blocksRaycasts = show;
            panel.interactable = show;
        }

        /// <summary>
        /// The localization key is set before SetText, and ForceMeshUpdate rebuilds the text mesh
        /// right away instead of at the next render.
        /// </summary>
        void AssignText(string title, string message)
        {
            if (titleText != null)
            {
                var localizedTextMeshPro = titleText.GetComponent<Elrenex.Core.Localization.Runtime.LocalizedTextMeshPro>();
                if (localizedTextMeshPro != null)
                {
                    localizedTextMeshPro.LocalizationKey = title;
                }

                titleText.SetText(title);
                titleText.ForceMeshUpdate(false, false);
            }

            if (messageText != null)
            {
                var localizedTextMeshPro = messageText.GetComponent<Elrenex.Core.Localization.Runtime.LocalizedTextMeshPro>();
                if (localizedTextMeshPro != null)
                {
                    localizedTextMeshPro.LocalizationKey = message;
                }

                messageText.SetText(message);
                messageText.ForceMeshUpdate(false, false);
            }
        }

        void SetCountdownActive(bool active)
        {
            if (countdownText != null)
                countdownText.gameObject.SetActive(active);
        }

        /// <summary>
        /// With both buttons assigned, at most one is shown: the user-home button in the rejoin and
        /// back-to-user-home states, the sign-in button otherwise. Without a user-home button, the
        /// sign-in button follows visible alone.
        /// </summary>
        void SetReturnButtonVisible(bool visible)
        {
            bool isFusionOrUserHome =
                _currentState == NetworkConnectivityChecker.EscalationState.FusionJoinFailed_5s
                || _currentState == NetworkConnectivityChecker.EscalationState.FailedToReconnectBackToUserHome;

            if (returnToUserHomeButton != null)
            {
                returnToUserHomeButton.gameObject.SetActive(visible && isFusionOrUserHome);
                if (returnToSignInButton != null)
                    returnToSignInButton.gameObject.SetActive(visible && !isFusionOrUserHome);
            }
            else if (returnToSignInButton != null)
            {
                returnToSignInButton.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Uses the same state test as SetReturnButtonVisible to choose between user home and
        /// sign-in.
        /// </summary>
        void OnReturnButtonClicked()
        {
            if (_currentState == NetworkConnectivityChecker.EscalationState.FusionJoinFailed_5s
                || _currentState == NetworkConnectivityChecker.EscalationState.FailedToReconnectBackToUserHome)
            {
                GoToUserHome();
                return;
            }

            GoToSignIn();
        }

        /// <summary>
        /// The flag is set before hiding so neither show method can reopen the panel until the
        /// login scene loads.
        /// </summary>
        void GoToSignIn()
        {
            _ctsLogout?.Cancel();

            _isReturningToSignIn = true;

            ShowPanel(false);
            _clientRunner.Logout(false);
        }

        /// <summary>
        /// Unlike GoToSignIn, this sets no block flag, so later connection events can show the
        /// panel again.
        /// </summary>
        void GoToUserHome()
        {
            _ctsLogout?.Cancel();

            ShowPanel(false);

            _userHomeLoader.JoinUserHome();
        }
    }
}
