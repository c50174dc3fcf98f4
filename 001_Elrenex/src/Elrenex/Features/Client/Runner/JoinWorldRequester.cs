/*
 * Drives a client's move into a VR world and keeps a short history of the worlds it finished
 * setting up. SendJoinWorldRequest stops music, shows the loading screen, resolves the world's
 * data and stage-light layout URLs, hands them to the sibling ClientRunner and asks the master
 * server to join. A returned session goes straight to ClientRunner; an empty one starts a timed
 * wait with a fallback query and a timeout dialog. OnConnected ends that wait, and the setup-done
 * event promotes the pending world to current and the old current to previous, which
 * BackToPreWorld uses. A network reconnect re-sends the last request, and SendJoinWorldViaSession
 * joins from a session string instead.
 */
using Newtonsoft.Json;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex._App.Core.Shared.USER_HOME.Scripts;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.Checker;
using Elrenex.Core.SceneLoader;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using Elrenex.Shared.DataStorage;
using Elrenex.Service.Worlds;
using Elrenex.Shared.Config.Network;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using RENLELOR.Features.Loading;
using RENLELOR.Features.Screens;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using VContainer;
using Debug = UnityEngine.Debug;

namespace Elrenex.Features.Client.Runner
{
    public class JoinWorldRequester : MonoBehaviour
    {
        /// <summary>
        /// Filled by VContainer field injection, so they are unset until this object has been
        /// injected.
        /// </summary>
        [Inject] private VrWorldApiHelper _vrWorldApiHelper;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private WorldServiceClient _worldServiceClient;
        [Inject] private ElrenexNetworkConfig _elrenexNetworkConfig;
        [Inject] private ScreenManager _screenManager;
        [Inject] private PlaylistDataStorage _playlistDataStorage;

        private UserHomeLoader _userHomeLoader;

        /// <summary>
        /// Seconds left in StartCountDown; it is set to 40 when a countdown starts and to 30 by
        /// CancelCountDown.
        /// </summary>
        [SerializeField] private int _shutDownTimer;
        /// <summary>
        /// Set only by OnConnected and cleared at the start of each countdown; a true value ends
        /// the countdown loop at its next check.
        /// </summary>
        [SerializeField] private bool _isConnected = false;

        private ClientRunner _clientRunner;

        /// <summary>
        /// Static, so these are shared by every instance. OnSendJoinWorldSuccess fires once the
        /// world URLs are resolved, before the master server is asked to join, so it does not mean
        /// the join succeeded.
        /// </summary>
        public static event Action OnJoinWorldTimedOut;
        public static Action OnRequestingJoinWorld;
        public static Action<string> OnSendJoinWorldSuccess;

        /// <summary>
        /// _worldDataSendRequest holds the caller's object from the latest request and is reused by
        /// OnConnected and rejoin. The other three are JSON deep copies that form a pending,
        /// current, previous chain advanced in OnSetupWordDone.
        /// </summary>
        private WorldData _worldDataSendRequest = null;
        private WorldData _pendingWorldData = null;
        private WorldData _currentWorldSetupDone = null;
        private WorldData _prevWorldData = null;

        /// <summary>
        /// Handlers are attached only while enabled, so a server change, reconnect or setup-done
        /// event raised while the object is disabled is missed.
        /// </summary>
        private void OnEnable()
        {
            ClientRunner.OnServerChanged += OnConnected;
            NetworkConnectivityChecker.OnReconnected += OnReconected;
            ProcessingManagerForComponent.OnAllComponentSetupDone += OnSetupWordDone;
        }

        private void OnDisable()
        {
            ClientRunner.OnServerChanged -= OnConnected;
            NetworkConnectivityChecker.OnReconnected -= OnReconected;
            ProcessingManagerForComponent.OnAllComponentSetupDone -= OnSetupWordDone;
        }

        /// <summary>
        /// Promotes the snapshot taken by SendJoinWorldRequest once all components report setup
        /// done. Example: join A, then B. After A, current = A, and previous = A because it was
        /// null. After B, previous = A and current = B. Each copy goes through a JSON round trip so
        /// the slots do not share objects.
        /// </summary>
        private void OnSetupWordDone()
        {
            SceneTransitionFlowLogger.Log(
                "JoinWorld",
                "SetupWorldDoneEvent",
                $"pending={_pendingWorldData?.WorldId ?? "<null>"} current={_currentWorldSetupDone?.WorldId ?? "<null>"} previous={_prevWorldData?.WorldId ?? "<null>"}",
                this);

            // A setup-done event with no request from this object leaves the history unchanged; a
            // join through SendJoinWorldViaSession is one such case.
            if (_pendingWorldData == null)
            {
                SceneTransitionFlowLogger.Log("JoinWorld", "SetupWorldDoneIgnoredNoPending", null, this);
                Debug.LogWarning("No pending world to finalize!");
                return;
            }

            // Nếu có world cũ thì lưu vào prev trước
            if (_currentWorldSetupDone != null)
            {
                // Must run before current is overwritten, or the world being left is lost.
                _prevWorldData = JsonConvert.DeserializeObject<WorldData>(JsonConvert.SerializeObject(_currentWorldSetupDone));
            }

            // Chuyển pending -> current
            _currentWorldSetupDone = JsonConvert.DeserializeObject<WorldData>(JsonConvert.SerializeObject(_pendingWorldData));

            // Nếu chưa có prev thì gán bằng current (tránh null)
            if (_prevWorldData == null)
            {
                // Happens only for the first finished world; BackToPreWorld then rejoins that same
                // world.
                _prevWorldData = JsonConvert.DeserializeObject<WorldData>(JsonConvert.SerializeObject(_currentWorldSetupDone));
            }

            Debug.Log($"[World] Current: {_currentWorldSetupDone?.Metadata.Name}");
            Debug.Log($"[World] Previous: {_prevWorldData?.Metadata.Name}");

            SceneTransitionFlowLogger.Log(
                "JoinWorld",
                "SetupWorldDoneFinalized",
                $"current={_currentWorldSetupDone?.WorldId ?? "<null>"} currentName={_currentWorldSetupDone?.Metadata?.Name ?? "<null>"} previous={_prevWorldData?.WorldId ?? "<null>"}",
                this);

            // Clearing turns a repeated setup-done event into a no-op until the next
            // SendJoinWorldRequest.
            _pendingWorldData = null; // clear khi xong
        }

        /// <summary>
        /// Re-sends the last requested world once connectivity returns; does nothing if no world
        /// was ever requested.
        /// </summary>
        private void OnReconected()
        {
            RejoinLatestWorld();
        }

        public void JoinDefaultWorld()
        {
            _userHomeLoader.JoinUserHome();
        }

        /// <summary>
        /// Logs and returns null when the lookup fails, so callers must check the result.
        /// </summary>
        private async Task<WorldData> GetDefaultWorldInfo()
        {
            var result = await _worldServiceClient.GetWorldByID(_elrenexNetworkConfig.worldDefaultId);
            if (result == null)
            {
                Debug.LogError($"Get Default World By ID failed! ID: {_elrenexNetworkConfig.worldDefaultId}");
            }

            return result;
        }

        private async Task<WorldData> GetWorldInfo(string worldId)
        {
            var result = await _worldServiceClient.GetWorldByID(worldId);
            if (result == null)
            {
                Debug.LogError($"Get Default World By ID failed! ID: {worldId}");
            }

            return result;
        }
        
        public async Task<WorldData> GetWorldInfoById(string worldId)
        {
            return await GetWorldInfo(worldId);
        }
        
        private void Awake()
        {
            // Needs the ClientRunner on this same GameObject; the home loader is searched
            // scene-wide, inactive objects included.
            _clientRunner      = GetComponent<ClientRunner>();
           _userHomeLoader = FindFirstObjectByType<UserHomeLoader>(FindObjectsInactive.Include);
        }

        /// <summary>
        /// StopAllCoroutines ends any running countdown along with every other coroutine of this
        /// behaviour. Because the method is async void, the caller does not wait for the timer
        /// reset and the two hides.
        /// </summary>
        private async void CancelCountDown()
        {
            StopAllCoroutines();
            _shutDownTimer = 30;
            await _screenManager.Hide<AlertDialogScreen>();
            await _screenManager.Hide<LoadingScreen>();
        }

        /// <summary>
        /// Hides dialogs and ends the countdown whatever isStartOk is, so a failed start also ends
        /// the wait without the timeout dialog. Only on success is the last requested world
        /// recorded as current in ClientDataStorage.
        /// </summary>
        private async void OnConnected(bool isStartOk)
        {
            SceneTransitionFlowLogger.Log(
                "JoinWorld",
                "OnServerChangedReceived",
                $"isStartOk={isStartOk} requestedWorld={_worldDataSendRequest?.WorldId ?? "<null>"}",
                this);
            await _screenManager.Hide<AlertDialogScreen>();
            CancelCountDown();
            _isConnected = isStartOk;
            if (isStartOk)
            {
                _clientDataStorage.SetCurrentWorld(_worldDataSendRequest);
                SceneTransitionFlowLogger.Log(
                    "JoinWorld",
                    "CurrentWorldSetAfterConnect",
                    $"world={_worldDataSendRequest?.WorldId ?? "<null>"}",
                    this);
            }
        }
        
        /// <summary>
        /// Waits one-second ticks for OnConnected to set _isConnected: after 5 s it asks the master
        /// server for the join info directly, after 10 s it gives up with the timeout dialog.
        /// </summary>
        private IEnumerator StartCountDown()
        {
            gameObject.SetActive(true);
            OnRequestingJoinWorld?.Invoke();
            _isConnected   = false;
            // Each pass decrements and then waits one second, so the checks see 39, 38 and so on.
            // The value 35 comes after five waits and triggers JoinWorldByApi; 30 comes after ten
            // waits and triggers the cancel, the dialog and the timeout event.
            _shutDownTimer = 40;
            var waitFor1Seconds = new WaitForSeconds(1f);
            while (!_isConnected && _shutDownTimer > 0)
            {
                _shutDownTimer--;
                yield return waitFor1Seconds;
                if (_shutDownTimer == 30)
                {
                    // CancelCountDown calls StopAllCoroutines from inside this coroutine, so the
                    // two lines after it still run before the coroutine halts at its next yield.
                    CancelCountDown();
                    ShowTimeOutDialog();
                    OnJoinWorldTimedOut?.Invoke();
                }
                if(_shutDownTimer == 35)
                {
                    JoinWorldByApi();
                }
            }

            // The timeout dialog at 10 s stops the coroutine and raises the timeout event itself, so
            // this point is reached only if that branch is skipped.
            if (_shutDownTimer == 0)
            {
                OnJoinWorldTimedOut?.Invoke();
            }
        }
        
        private async void ShowTimeOutDialog()
        {
            Debug.LogWarning("[Join world] Show timeout dialog !!!");
            await ShowAlertDialog("JoinWorld", "Connect to server timeout !");
        }

        /// <summary>
        /// The OK button calls StopAllCoroutines, so dismissing the alert also ends any countdown
        /// still running. The alert is shown scaled down and placed facing the camera.
        /// </summary>
        private async Task ShowAlertDialog(string title, string message)
        {
            AlertDialogScreenConfig alertDialogScreenConfig = new AlertDialogScreenConfig
            {
                Type          = AlertType.Error,
                Message       = message,
                CustomTitle   = title,
                OnClickOkButton = StopAllCoroutines
            };
            var alertConfig = new ScreenConfig().GetBuilder()
                .WithData(alertDialogScreenConfig)
                .WithScale(Vector3.one * 0.0008f)
                .Build();

            var screen = await _screenManager.Show<AlertDialogScreen>(false, alertConfig);

            _screenManager.DisplayUIFacingCamera(screen.gameObject, 1f);
        }

        private async void UnloadFallBackScene()
        {
            await ClientSceneLoader.UnloadFallBackScene();
        }

        /// <summary>
        /// Only a result whose status is exactly "matched" is forwarded to ClientRunner, with the
        /// session and world id from that result. Anything else is ignored and the countdown keeps
        /// running.
        /// </summary>
        private async void JoinWorldByApi()
        {
            Debug.LogWarning("[JOIN_WORLD] Manual join world info from Master server API !!!");
            var result = await _elrenexApi.MasterServerServiceClient.GetJoinWorldInfoAsync();
            if (result != null && result.status.Equals("matched"))
            {
                _clientRunner.OnJoinVrWorldSuccess(result.vrWorldSession, result.worldId);
            }
        }

        /// <summary>
        /// Marks the world as loading before resolving its URLs and returns GetWorldDataUrl's pair
        /// unchanged, including the empty pair on failure.
        /// </summary>
        private async Task<(string, string)> GetWorldLayout(string worldId)
        {
            _clientDataStorage.SetWorldIdLoading(worldId);
            return await GetWorldDataUrl(worldId);
        }

        /// <summary>
        /// Async void, so callers can neither await it nor see its errors; a null result or an
        /// exception ends with the loading screen hidden and an alert shown. A null worldData gives
        /// a null snapshot and then throws on WorldId inside the try, which takes the exception
        /// path.
        /// </summary>
        public async void SendJoinWorldRequest(WorldData worldData)
        {
            SceneTransitionFlowLogger.Log(
                "JoinWorld",
                "SendJoinWorldRequestStart",
                $"world={worldData?.WorldId ?? "<null>"} name={worldData?.Metadata?.Name ?? "<null>"}",
                this);

            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                _playlistDataStorage.MusicPlayer.StopCurrentPlayback();
                SceneTransitionFlowLogger.Log("Music", "StopCurrentPlaybackBeforeJoinWorld", $"world={worldData?.WorldId ?? "<null>"}", this);
            }

            await _screenManager.Show<LoadingScreen>(false);
            SceneTransitionFlowLogger.Log(
                "LoadingUI",
                "SimpleLoadingScreenShown",
                $"source=JoinWorldRequester world={worldData?.WorldId ?? "<null>"}",
                this);
            // Not awaited, so unloading the fallback scene overlaps the URL lookup.
            this.UnloadFallBackScene();
            
            // OnSetupWordDone later promotes this snapshot, while the original reference is kept
            // for OnConnected and rejoin.
            _pendingWorldData = JsonConvert.DeserializeObject<WorldData>(JsonConvert.SerializeObject(worldData));
            _worldDataSendRequest = worldData;
            try
            {
                SceneTransitionFlowLogger.Log("JoinWorld", "GetWorldDataUrlStart", $"world={worldData.WorldId}", this);
                (string worldDataUrl, string stageLightLayoutUrl) = await GetWorldDataUrl(worldData.WorldId);
                // Only the world data URL is checked, so a response carrying just a stage-light
                // URL also stops here. When both URLs are empty, GetWorldDataUrl has already
                // hidden the loading screen.
                if (string.IsNullOrEmpty(worldDataUrl))
                {
                    SceneTransitionFlowLogger.Log("JoinWorld", "GetWorldDataUrlFailedEmpty", $"world={worldData.WorldId}", this);
                    await _screenManager.Hide<LoadingScreen>();
                    return;
                }
                _clientDataStorage.SetWorldIdLoading(worldData.WorldId);
                _clientRunner.LinkProjectFile = worldDataUrl;
                _clientRunner.LinkLayoutStageLight = stageLightLayoutUrl;
                SceneTransitionFlowLogger.Log(
                    "JoinWorld",
                    "WorldDataUrlReady",
                    $"world={worldData.WorldId} hasWorldDataUrl={!string.IsNullOrEmpty(worldDataUrl)} hasStageLightUrl={!string.IsNullOrEmpty(stageLightLayoutUrl)}",
                    this);
                OnSendJoinWorldSuccess?.Invoke(worldData.WorldId);
                
                SceneTransitionFlowLogger.Log("JoinWorld", "JoinWorldApiStart", $"world={worldData.WorldId}", this);
                var joinWorldResult    = await _elrenexApi.MasterServerServiceClient.JoinWorldAsync("", worldData.WorldId);
                SceneTransitionFlowLogger.Log("JoinWorld", "JoinWorldApiResult", $"world={worldData.WorldId} resultNull={joinWorldResult == null} session={joinWorldResult?.vrWorldSession ?? "<null>"}", this);
                if (joinWorldResult != null)
                {
                    // With a session, ClientRunner connects at once. Without one, the countdown
                    // waits for ClientRunner to report the server change or for the fallback
                    // query.
                    if (!string.IsNullOrEmpty(joinWorldResult.vrWorldSession))
                    {
                        SceneTransitionFlowLogger.Log(
                            "JoinWorld",
                            "JoinVrWorldSuccessForwardToClientRunner",
                            $"world={worldData.WorldId} session={joinWorldResult.vrWorldSession}",
                            this);
                        _clientRunner.OnJoinVrWorldSuccess(joinWorldResult.vrWorldSession, worldData.WorldId);
                    }
                    else
                    {
                        // Stopping first keeps at most one countdown running when requests repeat.
                        StopAllCoroutines();
                        SceneTransitionFlowLogger.Log("JoinWorld", "JoinWorldApiNoSessionStartCountdown", $"world={worldData.WorldId}", this);
                        StartCoroutine(StartCountDown());
                    }
                }
                else
                {
                    SceneTransitionFlowLogger.Log("JoinWorld", "JoinWorldApiNullResult", $"world={worldData.WorldId}", this);
                    Debug.LogError("[JOIN_WORLD] Failed to join world !!! joinWorldResult is null");
                    await _screenManager.Hide<LoadingScreen>();
                    await ShowAlertDialog("JoinWorld", "Failed to join world: empty response from server.");
                }
            }
            catch (Exception ex)
            {
                SceneTransitionFlowLogger.Log("JoinWorld", "SendJoinWorldRequestException", $"world={worldData?.WorldId ?? "<null>"} error={ex.Message}", this);
                Debug.LogError($"[JOIN_WORLD] Exception during SendJoinWorldRequest: {ex}");
                await _screenManager.Hide<LoadingScreen>();
                await ShowAlertDialog("JoinWorld", "An error occurred while connecting to the world.");
            }
        }
        #region JOIN_BY_MESSAGE

        /// <summary>
        /// Returns false when the master server gives no result or no session. Example: a returned
        /// session "w1_eu_x" has an underscore, so "w1" becomes the world id, and its info and URLs
        /// are loaded before StartClient. No loading screen is shown and _pendingWorldData is not
        /// set, so this join does not advance the world history.
        /// </summary>
        public async Task<bool> SendJoinWorldViaSession(string vrWorldSession)
        {
            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                _playlistDataStorage.MusicPlayer.StopCurrentPlayback();
            }
            var joinWorldResult = await _elrenexApi.MasterServerServiceClient.JoinWorldViaSessionAsync(vrWorldSession);
            if (joinWorldResult == null)
            {
                Debug.Log("[JoinWorldRequester] SendJoinWorldViaSession returned null !!!");
                return false;
            }
            if (string.IsNullOrEmpty(joinWorldResult.vrWorldSession))
            {
                Debug.Log("Failed JoinWorldViaSession, no session returned !!! CODE " + joinWorldResult.errorCode + " \n" + joinWorldResult.errorMessage + " ");
                return false;
            }

            // Without an underscore no world id is derived, so ClientRunner starts with whatever
            // links and world id the previous join left.
            if (joinWorldResult.vrWorldSession.Contains("_"))
            {
                var worldId   = joinWorldResult.vrWorldSession.Split("_")[0];
                // Overwrites the request used by rejoin and OnConnected; if the lookup fails this
                // becomes null, and a later rejoin does nothing.
                _worldDataSendRequest = await GetWorldInfo(worldId);
                (string worldDataUrl, string stageLightLayoutUrl) = await GetWorldDataUrl(worldId);
                if (string.IsNullOrEmpty(worldDataUrl))
                {
                    return false;
                }
                _clientRunner.LinkProjectFile = worldDataUrl;
                _clientRunner.LinkLayoutStageLight = stageLightLayoutUrl;
                _clientDataStorage.CurrentWorldId = worldId;
                _clientDataStorage.SetWorldIdLoading(worldId);
                OnSendJoinWorldSuccess?.Invoke(worldId);
            }

            // Starts with the session the server returned, not the one passed in.
            _clientRunner.StartClient(joinWorldResult.vrWorldSession, true);

            return true;
        }
        
        #endregion
        
        #region HELPER_METHODS
        
        /// <summary>
        /// Succeeds if either URL is non-empty and returns both as received. Only when both are
        /// empty does it hide the loading screen and return an empty pair, so callers that need the
        /// world URL must check it themselves.
        /// </summary>
        private async Task<(string, string)> GetWorldDataUrl(string worldId)
        {
            (string worldDataUrl, string stageLightLayoutUrl) = await _vrWorldApiHelper.GetWorldDataURL(worldId);
           
            if (!string.IsNullOrEmpty(worldDataUrl) || !string.IsNullOrEmpty(stageLightLayoutUrl))
            {
                LogHelper.Log($"[JoinWorldRequester] World URL {worldDataUrl} stageLightLayoutUrl {stageLightLayoutUrl}", gameObject);
            }
            else
            {
                await _screenManager.Hide<LoadingScreen>();
                LogHelper.LogError("[JoinWorldRequester] World URL is empty ", gameObject);
                return (string.Empty, string.Empty);
            }
            
            return (worldDataUrl, stageLightLayoutUrl);
        }

        public async Task<(string, string)> GetWorldDataLayoutUrl(string worldId)
        {
            return await GetWorldDataUrl(worldId);
        }

        /// <summary>
        /// Also reachable from the inspector's context menu. Re-sending the same WorldData
        /// reference makes a fresh snapshot and a fresh URL lookup.
        /// </summary>
        [ContextMenu("RejoinCurrentWorld")]
        public void RejoinLatestWorld()
        {
            SceneTransitionFlowLogger.Log("JoinWorld", "RejoinLatestWorld", $"world={_worldDataSendRequest?.WorldId ?? "<null>"}", this);
            if (_worldDataSendRequest != null)
            {
                SendJoinWorldRequest(_worldDataSendRequest);
            }
        }

        /// <summary>
        /// Uses the normal request path, so the chain shifts once that world finishes setup. With
        /// current = B and previous = A, a call joins A, leaving current = A and previous = B;
        /// calling again returns to B.
        /// </summary>
        public void BackToPreWorld()
        {
            SceneTransitionFlowLogger.Log("JoinWorld", "BackToPreviousWorld", $"previous={_prevWorldData?.WorldId ?? "<null>"}", this);
            if (_prevWorldData == null)
            {
                Debug.LogWarning("No previous world!");
                return;
            }

            SendJoinWorldRequest(_prevWorldData);
        }

        [ContextMenu("TestSendJoinSession")]
        public void TestSendJoinSession()
        {
            // The returned Task is discarded, so its success flag and any exception go unobserved.
            SendJoinWorldViaSession("1978055542706278400_asia_203.0.113.10_27017");
        }
       
        #endregion
    }

   
}
