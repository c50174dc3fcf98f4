/*
 * Watches network reachability from a Unity coroutine and reports disconnects, reconnects and
 * timed escalation steps through static events. ProbeLoop repeatedly runs Probe, which feeds
 * HandleProbeResult; that method flips _isConnected only on a change of state, records when the
 * disconnect began and starts or stops the per-frame retry ticker. While disconnected, each loop
 * pass first calls UpdatePhaseAndEscalation, which compares the elapsed unscaled time against the
 * two escalation windows. Fusion join failures from JoinWorldRequester and ClientRunner arrive
 * separately through OnEnable subscriptions and are counted in _fusionRetryCount, which a
 * successful Fusion connect or a probe reconnect resets.
 */
using System;
using System.Collections;
using Elrenex.Features.Client.Runner;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Core.Networking.Checker
{
    public class NetworkConnectivityChecker : MonoBehaviour
    {
        public enum EscalationState
        {
            None,
            Lost_0s,
            StillTrying_20s,
            FinalRedirect_80s,
            FusionJoinFailed_5s,
            FailedToReconnectBackToUserHome
        }
        
        #region Inspector
        [Header("Target")]
        [Tooltip("Custom URL to probe for reachability (e.g., your backend health endpoint). Include protocol.")]
        [SerializeField] private string probeUrl = "https://www.google.com";

        [Header("Intervals")]
        [Tooltip("Seconds between connectivity checks when connected.")]
        [SerializeField] private float checkIntervalConnected = 10f;
        [Tooltip("Seconds between connectivity checks when disconnected.")]
        [SerializeField] private float checkIntervalDisconnected = 1f;

        [Header("Timeouts")]
        [Tooltip("Request timeout in seconds for each probe.")]
        [SerializeField] private int requestTimeoutSeconds = 5;

        [Header("Escalation Windows")]
        [Tooltip("First escalation at 20s: move to 'Still trying...' UI.")]
        [SerializeField] private float firstEscalationSeconds = 20f;
        [Tooltip("Additional 60s to reach total 80s before final redirect.")]
        [SerializeField] private float secondEscalationSeconds = 60f;

        [Header("Optional")]
        [Tooltip("Auto start checking on Awake.")]
        [SerializeField] private bool autoStart = true;
        #endregion

        #region Fusion Retry
        /// <summary>
        /// Counts Fusion join failures since the last success; it is serialized, so its starting
        /// value comes from the inspector data.
        /// </summary>
        [SerializeField] private int _fusionRetryCount = 0;
        #endregion

        #region State
        private bool _isConnected = true;
        private bool _checking;
        /// <summary>
        /// Unscaled time when the current outage began, or -1 while connected;
        /// UpdatePhaseAndEscalation does nothing while it is negative.
        /// </summary>
        private float _disconnectStart = -1f;
        private UnityEngine.Coroutine _probeLoop;
        private UnityEngine.Coroutine _retryTickLoop;

        private enum ReconnectPhase
        {
            None,
            Phase20s,
            Phase60s,
            FinalRedirect
        }

        private ReconnectPhase _phase = ReconnectPhase.None;
        
        public static event Action OnConnectionLost;
        public static event Action OnReconnected;
        public static event Action OnRetryTick;
        public static event Action<EscalationState> OnEscalateState;
        
        /// <summary>
        /// Static and publicly settable, so every instance and outside code share one value; probe
        /// transitions and Fusion failures both write it.
        /// </summary>
        public static float LastDisconnectStart { get; set; } = -1f;
        public bool IsConnected => _isConnected;
        public string ProbeUrl { get => probeUrl; set => probeUrl = value; }
        #endregion

        private void Awake()
        {
            if (autoStart)
            {
                StartChecking();
            }
        }

        private void OnEnable()
        {
            // Awake may already have started the loop, and the _checking guard in StartChecking
            // keeps a second ProbeLoop from starting.
            if (autoStart && !_checking)
            {
                StartChecking();
            }

            JoinWorldRequester.OnJoinWorldTimedOut += OnConnectToFusionFailed;
            ClientRunner.OnConnectedFailed += OnConnectToFusionFailed;
            ClientRunner.OnConnected += OnConnectToFusionSuccess;
        }

        private void OnDisable()
        {
            StopChecking();
            JoinWorldRequester.OnJoinWorldTimedOut -= OnConnectToFusionFailed;
            ClientRunner.OnConnectedFailed -= OnConnectToFusionFailed;
            ClientRunner.OnConnected -= OnConnectToFusionSuccess;
        }

        private void OnConnectToFusionSuccess()
        {
            _fusionRetryCount = 0;
        }
        private void OnConnectToFusionFailed()
        {
            // With no device network the probe loop already reports the outage, so a Fusion
            // failure adds nothing here and the counter is left unchanged.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }
            LastDisconnectStart = Time.unscaledTime;
            // The first three failures raise FusionJoinFailed_5s with the count going 1, 2, 3; the
            // fourth and any later failure raise FailedToReconnectBackToUserHome without raising
            // the count further.
            if (_fusionRetryCount >= 3)
            {
                OnEscalateState?.Invoke(EscalationState.FailedToReconnectBackToUserHome);
                return;
            }
            _fusionRetryCount++;
            OnEscalateState?.Invoke(EscalationState.FusionJoinFailed_5s);
        }

        public void StartChecking()
        {
            if (_checking) return;
            _checking = true;
            _probeLoop = StartCoroutine(ProbeLoop());
        }

        public void StopChecking()
        {
            _checking = false;
            // Clears the handle so a later StartChecking begins a fresh loop; _isConnected and the
            // outage time are left as they are.
            if (_probeLoop != null) { StopCoroutine(_probeLoop); _probeLoop = null; }
            StopRetryTickLoop();
        }

        private IEnumerator ProbeLoop()
        {
            while (_checking)
            {
                if (!_isConnected)
                {
                    // Escalation runs before the probe, so a threshold is noticed at most one
                    // probe plus one interval late; a probe can wait up to twice the timeout
                    // (HEAD, then GET) beyond the 1 s disconnected interval.
                    UpdatePhaseAndEscalation();
                }

                yield return Probe();

                var delay = _isConnected ? checkIntervalConnected : checkIntervalDisconnected;
                // A zero or negative interval yields a single frame instead, so the loop never
                // spins without giving control back to Unity.
                if (delay > 0f)
                {
                    yield return new WaitForSecondsRealtime(delay);
                }
                else
                {
                    yield return null;
                }
            }
        }

        private void StartRetryTickLoop()
        {
            // The stored handle makes this idempotent, so only one ticker runs per outage.
            if (_retryTickLoop != null) return;
            _retryTickLoop = StartCoroutine(RetryTickEachFrame());
        }

        private void StopRetryTickLoop()
        {
            if (_retryTickLoop == null) return;
            StopCoroutine(_retryTickLoop);
            _retryTickLoop = null;
        }
        
        private IEnumerator RetryTickEachFrame()
        {
            yield return null; // wait 1 frame
            // The loop also ends by itself once _isConnected turns true, though HandleProbeResult
            // stops it first.
            while (!_isConnected)
            {
                OnRetryTick?.Invoke();
                yield return null;
            }
        }
        #region  Event
        private void UpdatePhaseAndEscalation()
        {
            if (_disconnectStart < 0f) return;
            // With defaults, an outage starting at t=100 gives elapsed 25 at t=125, which is at
            // least 20 and under 80, so StillTrying_20s fires once; from t=180 onward
            // FinalRedirect_80s fires once.
            var elapsed = Time.unscaledTime - _disconnectStart;
            var total80 = firstEscalationSeconds + secondEscalationSeconds;

            // Trigger UI/behaviour changes at thresholds
            if (elapsed < firstEscalationSeconds)
            {
                // Each phase check makes every escalation event fire once per outage;
                // HandleProbeResult already sets Phase20s on disconnect, so Lost_0s is not raised
                // a second time here.
                if (_phase != ReconnectPhase.Phase20s)
                {
                    _phase = ReconnectPhase.Phase20s;
                    OnEscalateState?.Invoke(EscalationState.Lost_0s);
                }
            }
            else if (elapsed < total80)
            {
                if (_phase != ReconnectPhase.Phase60s)
                {
                    _phase = ReconnectPhase.Phase60s;
                    OnEscalateState?.Invoke(EscalationState.StillTrying_20s);
                }
            }
            else
            {
                if (_phase != ReconnectPhase.FinalRedirect)
                {
                    _phase = ReconnectPhase.FinalRedirect;
                    OnEscalateState?.Invoke(EscalationState.FinalRedirect_80s);
                }
            }
        }
        #endregion
        #region Probing
        private IEnumerator Probe()
        {
            // No device connectivity counts as a failed probe at once, without sending a request.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                HandleProbeResult(false);
                yield break;
            }

            if (string.IsNullOrEmpty(probeUrl))
            {
                HandleProbeResult(false);
                yield break;
            }

            bool success = false;

            // Try a light HEAD request first
            using (var req = new UnityWebRequest(probeUrl, UnityWebRequest.kHttpVerbHEAD))
            {
                req.downloadHandler = new DownloadHandlerBuffer();
                // Mathf.Max clamps the timeout to at least 1 second, so 0 or negative inspector
                // values cannot mean no timeout.
                req.timeout = Mathf.Max(1, requestTimeoutSeconds);

                yield return req.SendWebRequest();

                // Success needs both a completed transport and a 2xx or 3xx code; for example, a
                // server answering HEAD with 405 falls through to the GET below.
                if (req.result == UnityWebRequest.Result.Success && IsHttpOk(req.responseCode))
                    success = true;
            }

            // Fallback to GET if HEAD failed or unsupported
            if (!success)
            {
                using (var req = UnityWebRequest.Get(probeUrl))
                {
                    req.downloadHandler = new DownloadHandlerBuffer();
                    
                    req.timeout = Mathf.Max(1, requestTimeoutSeconds);

                    yield return req.SendWebRequest();

                    if (req.result == UnityWebRequest.Result.Success && IsHttpOk(req.responseCode))
                        success = true;
                }
            }

            HandleProbeResult(success);
        }

        #endregion

        #region State Transitions
        private void HandleProbeResult(bool success)
        {
            if (success)
            {
                // Only the change from disconnected to connected acts; repeated successes raise
                // nothing.
                if (!_isConnected)
                {
                    // Reconnected
                    _isConnected = true;
                    _disconnectStart = -1f;
                    LastDisconnectStart = -1f;
                    _phase = ReconnectPhase.None;
                    _fusionRetryCount = 0;
                    StopRetryTickLoop();
                    OnReconnected?.Invoke();
                    Debug.LogWarning($"[NetworkChecker] Reconnected !!! >>>>>>>>>");
                }
            }
            else
            {
                if (_isConnected)
                {
                    // Disconnected
                    _isConnected = false;
                    _disconnectStart = Time.unscaledTime;
                    LastDisconnectStart = _disconnectStart;
                    // The phase is set before Lost_0s is raised, so the next
                    // UpdatePhaseAndEscalation pass sees Phase20s and stays silent.
                    _phase = ReconnectPhase.Phase20s;
                    OnConnectionLost?.Invoke();
                    Debug.LogWarning($"[NetworkChecker] <<<<<<<<< Connection to server lost]");
                    OnEscalateState?.Invoke(EscalationState.Lost_0s);
                    StartRetryTickLoop();
                }
            }
        }
        #endregion

        #region Utils
        private bool IsHttpOk(long code)
        {
            // Redirects count as reachable; 404 or 500 count as a failure.
            return code >= 200 && code < 400;
        }

        // Public helper to trigger an immediate probe on demand
        public void TriggerManualProbe()
        {
            // Only restarts a stopped loop; while checking is already running this returns without
            // probing.
            if (!_checking)
            {
                StartChecking();
            }
        }
        #endregion
    }
}
