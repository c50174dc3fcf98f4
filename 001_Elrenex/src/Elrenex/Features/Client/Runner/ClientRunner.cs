/*
 * Runs the client side of a Photon Fusion session on Unity: it works out a session name, shuts
 * down any previous NetworkRunner, creates a new runner from a prefab and starts it in client
 * mode. Progress is reported through static events. A runner is started only through StartClient,
 * which is reached from a matchmaking notification (ListenMatchFound), from OnJoinVrWorldSuccess,
 * or from the context-menu entries. JoinWorldSession and JoinCustomWorld choose a session and
 * region and send a join request to the master server API, but they start no runner themselves.
 * The class registers itself as a runner callback handler. It forwards input and reliable-data
 * callbacks to subscribers and turns shutdowns and connection failures into OnConnectedFailed.
 * Logout tears down the API session, the service caches, the runner, persistent objects and the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using _App.Features.CLIENT.SETUP_CLIENT.Scripts;
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Photon.Realtime;
using Fusion.Sockets;
using Elrenex._App.Core.ElrenexApiSdk.UserApiSdk;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.Notifications;
using Elrenex.Features.Server.Cmd;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.VContainer;
using Elrenex.Shared.WebSocket;
using Elrenex.Shared.WebSocket.Notifications;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using TORREBEX.UI.Management;
using RENLELOR.Features.Loading;
using RENLELOR.Features.Login;
using VContainer;

namespace Elrenex.Features.Client.Runner
{
    public class ClientRunner : MonoBehaviour, INetworkRunnerCallbacks
    {
        [SerializeField] private bool _isSwitchServer;
        /// <summary>
        /// Prefab copied as a child of this object every time a client starts, so each session gets
        /// its own new runner instance.
        /// </summary>
        [SerializeField] private NetworkRunner _runnerPrefab;
        [Inject, SerializeField] private WebSocketManager _webSocketManager;
        [Inject, SerializeField] private ElrenexNetworkConfig _elrenexNetworkConfig;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject, SerializeField] private WebSocketManager _wsManager;
        [Inject, SerializeField] private NotificationScheduler _notificationScheduler;
        /// <summary>
        /// Number of reconnect attempts made through BackToUserHome. It is serialized, so it shows
        /// in the inspector, and it is set back to zero when that method falls through to logout.
        /// </summary>
        [SerializeField] private int _reconnectCounter;
        [Inject] private ScreenManager   _screenManager;
        [Inject] private GlobalSettingsManager _globalSettingsManager;

        /// <summary>
        /// The runner of the current or most recent session, replaced on every start. It is null
        /// before the first start; EnableInput and GetCurrentSessionName need it to exist.
        /// </summary>
        public NetworkRunner _runner;
        /// <summary>
        /// Taken from the components of each new runner, so it points at the new instance after
        /// every start and is null before the first one, which SetMicroStatus checks for.
        /// </summary>
        public Photon.Voice.Unity.UtilityScripts.MicAmplifier MicAmplifier;
        public Photon.Voice.Unity.Recorder Recorder;
        /// <summary>
        /// Added once in Awake and passed as the SceneManager of every StartGameArgs, so it is
        /// reused across all runners this object creates.
        /// </summary>
        private NetworkSceneManagerDefault _networkSceneManagerDefault;
        [Inject] private Service.Worlds.WorldServiceClient _worldServiceClient;
        [Inject] private Service.Interaction.InteractionServiceClient _interactionServiceClient;
        [Inject] private Service.Profile.ProfileServiceClient _profileServiceClient;
        [Inject] private Service.Profile.FriendServiceClient _friendServiceClient;
        [Inject] private ReticleManager _reticleManager;
        [SerializeField] private string _worldThumbNail;
        /// <summary>
        /// False until the first JoinCustomWorld request completes without a GraphQL error. From
        /// then on, every later request first clears the static game-event data.
        /// </summary>
        private bool _isFirstStartClient;
        [Inject] private Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts.PlaylistDataStorage _playlistDataStorage;

        [SerializeField] private InputActionAsset _playerVRInputAction;

        [Header("LINK_LAYOUT_MODEL")]

        public string LinkProjectFile = "https://res.world-host.example/worlds/world_10.zip";

        [Header("LINK_LAYOUT_STAGELIGHT")]
        public string LinkLayoutStageLight = "https://files.world-host.example/core-dev/public/file/test-stage-light-layout/1/amkbaq9g8l9mrdpuq0f6uq/stage-light-layout-v0.json";

        /// <summary>
        /// These events are static, so they are shared by all instances and stay subscribed until
        /// each subscriber removes itself.
        /// </summary>
        public static event Action OnConnected;
        public static event Action OnConnectedFailed;
        public static event Action<string> OnSceneLoaded;
        public static event Action<bool> OnServerChanged;

        /// <summary>
        /// Raised from OnReliableDataReceived only after at least one subscriber exists.
        /// </summary>
        public static event Action<PlayerRef, ReliableKey, ArraySegment<byte>> OnReliableDataReceiveDone;

        public static event Action<PlayerRef, ReliableKey, float> OnReliableDataReceiving;
        /// <summary>
        /// Filled by SetPlayerInputCallBack and invoked from OnInput each time Fusion polls this
        /// client for input.
        /// </summary>
        private event Action<NetworkInput> _onPlayerInput;
        private CancellationTokenSource _cancellationTokenSource = new();
        
        
        private void Awake()
        {
            // Turns off vSync so the frame rate is not tied to the display refresh.
            QualitySettings.vSyncCount = 0;
            // Added here so the scene manager exists before any StartGameArgs is built.
            _networkSceneManagerDefault = gameObject.AddComponent<NetworkSceneManagerDefault>();
        }
        
        private void OnEnable()
        {
            // The subscription is paired with OnDisable, so a disabled runner ignores matchmaking
            // notifications.
            _notificationScheduler.OnNewMatchMakingNotificationReceived += ListenMatchFound;
        }

        private void OnDisable()
        {
            _notificationScheduler.OnNewMatchMakingNotificationReceived -= ListenMatchFound;
        }

        /// <summary>
        /// On a successful match, starts a client for the notified session with server switching
        /// on. On failure, raises OnConnectedFailed and logs the error code and reason.
        /// </summary>
        private void ListenMatchFound(
            NotificationSocketData<MatchFoundData> matchFoundNotification)
        {
            LogHelper.LogWarning("[JOIN_WORLD] Received message from WebSocket: " + matchFoundNotification.data.session);
            var wsData = matchFoundNotification.data;
            LogHelper.LogWarning($"Joining world with [world_id] {wsData.session} with msg \n {wsData.message}");

            if (wsData.success)
            {
                OnJoinVrWorldSuccess(wsData.session);
            }
            else
            {
                OnConnectedFailed?.Invoke();
                LogHelper.LogError($"[JOIN_WORLD] Join session {wsData.worldId} failed code {wsData.errorCode} Reason {wsData.errorMessage}");
            }
        }

        [ContextMenu("SwitchToWorldA")]
        public void SwitchToWorldA()
        {
            // Sets a fixed project link and starts a session named "WorldA"; the next method does
            // the same for "WorldC".
            StartCustomSeason("WorldA", "https://worlds-test.example/world_tao.zip");
        }
        
        [ContextMenu("SwitchToWorldC")]
        public void SwitchToWorldC()
        {
            StartCustomSeason("WorldC", "https://worlds-test.example/world_space.zip");
        }
        
        [ContextMenu("StartCustomSeason")]
        public void StartCustomSeason()
        {
            // Uses the configured worldId as the session name. Each call adds one more
            // subscription of the scene handler to the static OnSceneLoaded.
            StartClient(_elrenexNetworkConfig.FusionConfigInfo.worldId, true);
            OnSceneLoaded += ClientRunnerOnOnSceneLoaded;
        }
        

        public void StartCustomSeason(string worldId, string linkProjectFile)
        {
            // Stores the link before starting, so it is in place for the whole start sequence.
            LinkProjectFile = linkProjectFile;
            StartClient(worldId, true);
            OnSceneLoaded += ClientRunnerOnOnSceneLoaded;

        }


        /// <summary>
        /// An async void method, so callers cannot await it or observe its exceptions. It opens the
        /// loading scene first, then shows the progress screen on top of it.
        /// </summary>
        private async void ShowLoadingOnChangeServer()
        {
            SceneTransitionFlowLogger.Log(
                "ClientRunner",
                "ShowLoadingOnChangeServerStart",
                "activeScene=" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                this);
            
            await Elrenex.Core.SceneLoader.ClientSceneLoader.OpenLoadingScene();
            var loadingScreen = await _screenManager.Show<LoadingWorldProgressScreen>();
            SceneTransitionFlowLogger.Log(
                "LoadingUI",
                "LoadingWorldProgressScreenShown",
                "screen=" + (loadingScreen != null ? loadingScreen.name : "<null>") +
                " activeScene=" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                this);
        }

        private async void ClientRunnerOnOnSceneLoaded(string sceneName)
        {
            // Only the in-game scene hides the login screen; any other scene name leaves it as it
            // is.
            if (sceneName == "6_IN_GAME")
            {
                await _screenManager.Hide<LoginScreen>();
            }
        }

        /// <summary>
        /// A null or empty session name falls back to the user's CurrentWorldID, which is the last
        /// session that started successfully. The world id is worked out only so it can be logged.
        /// </summary>
        public async void StartClient(string sessionName, bool isServerSwitching)
        {
            SceneTransitionFlowLogger.Log(
                "ClientRunner",
                "StartClientRequested",
                $"session={sessionName ?? "<null>"} isServerSwitching={isServerSwitching}",
                this);
            LogHelper.Log("Room name: " + sessionName + " - Lobby name: " + _elrenexNetworkConfig.FusionConfigInfo.LobbyName);
            if (string.IsNullOrEmpty(sessionName))
            {
                sessionName = _userApi.CurrentWorldID;
            }

            var worldId = Elrenex.Shared.Utils.GlobalHelper.GetWorldId(sessionName);
            SceneTransitionFlowLogger.Log(
                "ClientRunner",
                "StartClientResolvedWorld",
                "session=" + (sessionName ?? "<null>") + " worldId=" + (worldId ?? "<null>"),
                this);
            
            try
            {
                // Clears the thumbnail before each new join.
                _worldThumbNail = string.Empty;
                OnJoinWorldSuccess(sessionName,isServerSwitching);
            }
            catch (GraphQLException e)
            {
                OnJoinWorldFalse();
                LogHelper.LogError(e);
            }
        }
        
        private void OnJoinWorldFalse()
        {
            LogHelper.LogError("==> OnJoinWorldFalse");
            OnConnectedFailed?.Invoke();
        }

        private void OnJoinWorldSuccess(string sessionName, bool isServerSwitching)
        {
            var region = string.Empty;
            // Region is the second underscore-separated part, and only when there are at least
            // three parts. For example, "a_eu_1" gives "eu", while "a_eu" gives no region, so the
            // name server picks one.
            var serverTemps = sessionName.Split("_");
            if (serverTemps.Length > 2)
            {
                region = serverTemps[1];
            }
            
            // Scene is left at its default, so the client does not choose a scene itself. NAT
            // punchthrough is turned off for these connections.
            StartGameArgs startGameArgs = new StartGameArgs()
            {
                GameMode = GameMode.Client,
                SceneManager = _networkSceneManagerDefault,
                Scene = default,
                SessionName = sessionName,
                CustomLobbyName = _elrenexNetworkConfig.FusionConfigInfo.LobbyName,
                DisableNATPunchthrough = true,
                CustomPhotonAppSettings =  BuildCustomAppSetting(region),
            };
            // CurrentWorldID is updated only after StartGame succeeds, so a failed start keeps the
            // previous value for the fallback in the public StartClient.
            StartClient(startGameArgs,isServerSwitching, () =>
            {
                _userApi.CurrentWorldID = sessionName;
                
            });
        }        
        
        private FusionAppSettings BuildCustomAppSetting(string region)
        {
            // Works on a copy so the changes to UseNameServer and FixedRegion do not alter the
            // global Photon settings. A region such as "EU" is lowercased to "eu".
            var appSettings = PhotonAppSettings.Global.AppSettings.GetCopy();
            appSettings.UseNameServer = true;

            if (!string.IsNullOrEmpty(region))
            {
                appSettings.FixedRegion = region.ToLower();
                Debug.LogWarning("Using FixedRegion: " + region);
            }

            return appSettings;
        }        
        
        /// <summary>
        /// Runs in this order: stop music, shut down the old runner when switching, create the new
        /// runner, register callbacks, apply mic settings, StartGame, and then report the result.
        /// Like the other async void methods, its failures cannot be seen by the caller.
        /// </summary>
        private async void StartClient(StartGameArgs startGameArgs, bool isSwitchServer = false, Action onStartOk = null)

        {
            SceneTransitionFlowLogger.Log(
                "Fusion",
                "StartGameFlowStart",
                $"session={startGameArgs.SessionName ?? "<null>"} isSwitchServer={isSwitchServer}",
                this);

            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                _playlistDataStorage.MusicPlayer.StopCurrentPlayback();
                SceneTransitionFlowLogger.Log(
                    "Music",
                    "StopCurrentPlaybackBeforeSceneSwitch",
                    "session=" + (startGameArgs.SessionName ?? "<null>"),
                    this);
            }

            // The old runner is shut down only when one exists and switching is requested. The
            // shutdown is awaited, so the old session ends before the new runner is created.
            if (!Equals(null, _runner) & isSwitchServer)
            {
                SceneTransitionFlowLogger.Log(
                    "Fusion",
                    "DisconnectOldRunnerStart",
                    "session=" + (startGameArgs.SessionName ?? "<null>"),
                    this);
                await Disconnect();
                SceneTransitionFlowLogger.Log(
                    "Fusion",
                    "DisconnectOldRunnerDone",
                    "session=" + (startGameArgs.SessionName ?? "<null>"),
                    this);
                SceneTransitionFlowLogger.Log(
                    "Fusion",
                    "OnServerChangedInvokeFalse",
                    "session=" + (startGameArgs.SessionName ?? "<null>"),
                    this);
                // Tells listeners that the old server is gone; true is raised later, once the new
                // start succeeds.
                OnServerChanged?.Invoke(false);
                
                LogHelper.LogWarning($"Shutdown client !");

            }

            _runner = Instantiate(_runnerPrefab, transform);
            MicAmplifier = _runner.GetComponent<Photon.Voice.Unity.UtilityScripts.MicAmplifier>();
            Recorder = _runner.GetComponent<Photon.Voice.Unity.Recorder>();
            // The NetworkEvents component on the runner is registered alongside this class, so
            // callbacks wired in the inspector and this class's handlers both receive runner
            // events.
            var networkEvent = _runner.gameObject.GetComponent<NetworkEvents>();
            _runner.AddCallbacks(networkEvent);
            _runner.AddCallbacks(this);


            // Sound settings are applied again because each runner brings a new MicAmplifier
            // component.
            _globalSettingsManager.GetSoundSettings()
                .MicAmplifier(MicAmplifier);

            SceneTransitionFlowLogger.Log(
                "Fusion",
                "StartGameAsyncStart",
                "session=" + (startGameArgs.SessionName ?? "<null>") +
                " scene=" + (Convert.ToString(startGameArgs.Scene) ?? "<null>"),
                this);
            var startGameResult = await _runner.StartGame(startGameArgs);
            SceneTransitionFlowLogger.Log(
                "Fusion",
                "StartGameAsyncResult",
                $"session={startGameArgs.SessionName ?? "<null>"} ok={startGameResult.Ok} shutdownReason={startGameResult.ShutdownReason} message={startGameResult.ErrorMessage}",
                this);
            
          
            if (startGameResult.Ok)
            {
                LogHelper.LogWarning("Client start OK !!!");
                // On success the user is marked as out of their home world and the loading UI
                // starts without being awaited. Then onStartOk runs, and after that
                // OnServerChanged(true) is raised.
                _clientDataStorage.IsInUserHome = false;
              
                    ShowLoadingOnChangeServer();

                onStartOk?.Invoke();
                SceneTransitionFlowLogger.Log(
                    "Fusion",
                    "OnServerChangedInvokeTrue",
                    "session=" + (startGameArgs.SessionName ?? "<null>"),
                    this);
                OnServerChanged?.Invoke(true);
            }
            else
            {
                // A failed start is only logged here; no failure event is raised by this branch.
                LogHelper.Log($"Reason {startGameResult.ShutdownReason} /n Message {startGameResult.ErrorMessage}");
            }
        }
        
        
        /// <summary>
        /// Decides how to join. A custom config worldId overrides the -session argument.
        /// Direct-from-server mode with a session starts the client at once. Select-server mode
        /// stops after the region lookup. A custom session takes its region from -region, or
        /// "Europe" by default. Otherwise the user's home world is requested.
        /// </summary>
        private async void JoinWorldSession()
        {
            try
            {
                var session = GetSession();


                if (!string.IsNullOrEmpty(_elrenexNetworkConfig.FusionConfigInfo.worldId) 
                    && _elrenexNetworkConfig.FusionConfigInfo.isCustomConfig)
                {
                    session = _elrenexNetworkConfig.FusionConfigInfo.worldId;
                }

                if (_elrenexNetworkConfig.FusionConfigInfo.isDirectFromMyServer && !string.IsNullOrEmpty(session))
                {
                    LogHelper.LogWarning(
                        $"[JoinWorldSession] Join session DirectFromMyServer = {session}");

                    OnJoinVrWorldSuccess(session);
                    return;
                }
                
                
                var region = await GetRegion();
                
                if (_elrenexNetworkConfig.FusionConfigInfo.isSelectServer)
                {   
                    return;
                }
                
                              
                // Preference for custom session
                if (!string.IsNullOrEmpty(session))
                {
                    LogHelper.LogWarning(
                        $"[JoinWorldSession] Join session with custom SESSION = {session}");
                    region = GetRegionByCmd();
                }
                else
                {
                    // With no session given, the home world id from the user API becomes the
                    // session.
                    session = (await _elrenexApi.User.GetUserHomeWorld()).id;
                    LogHelper.LogWarning(
                        $"[JoinWorldSession] Join session with SAAS SESSION = {session}");
                }
                
                // "Unknown" and empty regions both become empty, which leaves the master server to
                // choose.
                if (region.Equals("Unknown") || string.IsNullOrEmpty(region))
                {
                    region = string.Empty;
                }
                
                JoinCustomWorld(region, session );
            }
            catch (Exception e)
            {
                
                LogHelper.LogError(e);
                OnJoinUserHomeWorldFalse();
            }
        }
        
        private void OnJoinUserHomeWorldFalse()
        {
            LogHelper.LogError("Join World Failed !!!");
        }

        /// <summary>
        /// Starts with switching on, so any existing runner is shut down first. StartClient is
        /// async void, so the world id is stored while the start is still running, and only when it
        /// is non-empty.
        /// </summary>
        public void OnJoinVrWorldSuccess(string vrWorldSession, string worldId = "")
        {
            
            StartClient(vrWorldSession, true);

            if (!string.IsNullOrEmpty(worldId))
            {
                _clientDataStorage.CurrentWorldId = worldId;    
            }
        }

        [ContextMenu("JoinUserHome")]
        public void ChangeRoomToUserHome()
        {
        }
        

        /// <summary>
        /// Returns empty scene info when the active scene is not in the build settings. Otherwise
        /// it returns build index 2, loaded in single mode.
        /// </summary>
        protected virtual NetworkSceneInfo CurrentSceneInfo()
        {
            var activeScene = SceneManager.GetActiveScene();
            var scene = default(SceneRef);

            if (activeScene.buildIndex < 0 || activeScene.buildIndex >= SceneManager.sceneCountInBuildSettings)
            {
                LogHelper.LogError("Current scene is not part of the build settings");
            }
            else
            {
                scene = SceneRef.FromIndex(2);
            }

            var sceneInfo = new NetworkSceneInfo();
            if (scene.IsValid)
            {
                sceneInfo.AddSceneRef(scene, LoadSceneMode.Single);
            }

            return sceneInfo;
        }

        /// <summary>
        /// Callbacks build up across calls; none are removed in this class.
        /// </summary>
        public void SetPlayerInputCallBack(Action<NetworkInput> onPlayerInput)
        {
            _onPlayerInput += onPlayerInput;
        }

        #region INetworkRunnerCallbacks

        public void OnInput(NetworkRunner runner, NetworkInput input)
        {
            _onPlayerInput?.Invoke(input);
        }

        public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }

        public async void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key,
            ArraySegment<byte> data)
        {
            // UniTask.WaitUntil checks every frame until someone subscribes, so data that arrives
            // early is held rather than lost.
            await UniTask.WaitUntil(() => OnReliableDataReceiveDone != null);
            OnReliableDataReceiveDone?.Invoke(player, key, data);
        }

        public async void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key,
            float progress)
        {
            // Progress updates wait for a subscriber in the same way as completed data does.
            await UniTask.WaitUntil(() => OnReliableDataReceiving != null);
            OnReliableDataReceiving?.Invoke(player, key, progress);
        }

        public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }

        public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
        public void OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
        public void OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
        public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
        {
            // Only a non-Ok reason counts as a failure. Disconnect shuts down with Ok, so
            // switching servers or logging out does not raise OnConnectedFailed here.
            if (shutdownReason != ShutdownReason.Ok)
            {
                OnConnectedFailed?.Invoke();
            }

            LogHelper.LogWarning($"Client Shutdown with Reason " + shutdownReason);
        }

        public void OnConnectedToServer(NetworkRunner runner)
        {
            OnConnected?.Invoke();
        }


        public void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason)
        {
            LogHelper.LogError($"[ClientRunner] OnDisconnectedFromServer {reason}");
            // Both a disconnect and a failed connect raise the same failure event, so listeners
            // cannot tell them apart.
            OnConnectedFailed?.Invoke();
        }

        public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }

        public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason)
        {
            LogHelper.LogError($"[ClientRunner] OnConnectFailed");
            OnConnectedFailed?.Invoke();
        }

        public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }

        public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList) { }

        public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) { }

        public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }

        public void OnSceneLoadDone(NetworkRunner runner)
        {
            SceneTransitionFlowLogger.Log(
                "FusionScene",
                "OnSceneLoadDone",
                "activeScene=" + SceneManager.GetActiveScene().name +
                " runner=" + (runner != null ? runner.name : "<null>"),
                this);
            // Forwards the active scene name, which ClientRunnerOnOnSceneLoaded uses to hide the
            // login screen.
            OnSceneLoaded?.Invoke(SceneManager.GetActiveScene().name);
        }

        public void OnSceneLoadStart(NetworkRunner runner)
        {
        }

        #endregion

        public void EnableInput(bool isEnable)
        {
            // Needs _runner to be set; it controls whether this client sends input to the session.
            _runner.ProvideInput = isEnable;
        }

        public void SetMicroStatus(bool isOn)
        {
            if (Recorder == null)
            {
                LogHelper.LogError("Recorder is not init yet !!!");
                return;
            }

            // Turns voice recording on the runner's Recorder on or off.
            Recorder.RecordingEnabled = isOn;
        }


        /// <summary>
        /// Unblock player input from controller
        /// </summary>
        [ContextMenu("UnBlockControllerInput")]
        public void UnBlockControllerInput()
        {
            BlockPlayerInputFromController(false);
        }

        /// <summary>
        /// Enables or disables the whole VR input asset, not single actions. UnBlockControllerInput
        /// is a menu shortcut for false.
        /// </summary>
        public void BlockPlayerInputFromController(bool isBlocked)
        {
            if (isBlocked)
            {
                _playerVRInputAction.Disable();
            }
            else
            {
                _playerVRInputAction.Enable();
            }

            LogHelper.LogWarning("Player controller input " + isBlocked);
        }

        /// <summary>
        /// Shorthand for the user API, used for CurrentWorldID in both StartClient and the start
        /// callback.
        /// </summary>
        private UserApiClient _userApi => _elrenexApi.User;

        public async UniTask Disconnect()
        {
            if (_runner == null)
            {
                return;
            }
            // Shuts down with ShutdownReason.Ok and destroys the runner's GameObject. Returns at
            // once when no runner was ever created.
            await _runner.Shutdown(true, ShutdownReason.Ok, true);
        }

        public void BackToUserHome(bool isReconnect = false)
        {
            LogHelper.Log($"{nameof(BackToUserHome)}");
            // With isReconnect set, the counter lets the calls at counts 0 through 3 join the world
            // session and return (four retries). The fifth call, or any call without isReconnect,
            // logs out and resets the counter, with no join started beside the logout.
            if (_reconnectCounter <= 3 && isReconnect)
            {
                JoinWorldSession();
                _reconnectCounter++;
                return;
            }
            
            // Logout is not awaited here, so the counter is reset while logout is still running.
            Logout();
            _reconnectCounter = 0;
        }

        public void JoinUserHomeAfterLogin()
        {
            
            JoinWorldSession();
        }

        private string GetSession()
        {
            // Reads the value of the -session command-line argument.
            return CommandLineUtils.GetCommandArgument("-session");
        }

        private string GetRegionByCmd()
        {
            // A missing -region argument falls back to "Europe".
            var region = CommandLineUtils.GetCommandArgument("-region");
            if (string.IsNullOrEmpty(region))
            {
                region = "Europe";
            }
            return region;
        }

       

        /// <summary>
        /// Asks the master-server region API for the caller's region. Returns an empty string when
        /// the response is null or the request throws, and logs the exception.
        /// </summary>
        [ContextMenu("GetCountry")]
        public async Task<string> GetRegion()
        {
            var region = string.Empty;

            try
            {
                var detectCountryDto = await _elrenexApi.MasterServerRegion.GetCountryAsync();
                if (detectCountryDto != null)
                {
                    region = detectCountryDto.region;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError($"[GetRegion] Exception failed : " + e);
                return region;
            } 
            return region;
        }

        /// <summary>
        /// Joins the user's home world with a region chosen by the caller. Only GraphQL errors are
        /// caught and logged.
        /// </summary>
        public async void JoinUserHomeWithRegion(string region)
        {
            try
            {
                var userHome = await _elrenexApi.User.GetUserHomeWorld();
                LogHelper.LogWarning($"JoinUserHomeWithRegion [{region}] UserHomeWorldId =[{userHome.id}]");
                JoinCustomWorld(region, userHome.id);
            }
            catch (GraphQLException e)
            {
                LogHelper.LogError("[GQL Request ERROR] " + e);
            }
        }

        /// <summary>
        /// Sends a join request to the master server. It does not start a runner; the client is
        /// started when a matchmaking notification reaches ListenMatchFound.
        /// </summary>
        public async void JoinCustomWorld(string region, string worldId, Action onJoinFailed = null)
        {
            try
            {
                // From the second request on, the static event data is cleared first. That call is
                // not awaited, so the clearing can overlap the join request.
                if (_isFirstStartClient)
                {
                    LogHelper.Log($"{nameof(InGameLifeTimeScope)} has value");
                    
                    InGameLifeTimeScope.Instance
                        .InGamePresenter
                        .GetManager<GameEventManager>()
                        .ClearDataObjectStaticAsync();
                }

                LogHelper.LogWarning("Requested to MasterServer \n Region [" + region + "] and [" + worldId + "]");
                var response = await _elrenexApi.MasterServerJoinWorld.JoinWorldAsync(region, worldId);
                // result is true only when the returned vrWorldSession is non-null and equal to
                // the empty string; any other response invokes onJoinFailed.
                var result = response.vrWorldSession != null && response.vrWorldSession.Equals(string.Empty);
                
                if (result == false)
                {
                    onJoinFailed?.Invoke();
                }
                
                LogHelper.LogWarning($"Requested result isOk [{result}]");
                // Reached whether or not result was true, so the next request always clears the
                // event data, and this client is marked as not the server.
                _isFirstStartClient = true;
                InGameLifeTimeScope.Instance.InGamePresenter.IsServer = false;
            }
            catch (GraphQLException e)
            {
                // On a GraphQL error, onJoinFailed runs and _isFirstStartClient keeps its old
                // value.
                onJoinFailed?.Invoke();
                LogHelper.LogError("[GQL Request ERROR] " + e);
            }
        }

        public bool IsGameConnnected()
        {
            // False when no runner exists or the runner is not connected.
            return _runner != null && _runner.IsConnectedToServer;
        }
        
        public string GetCurrentSessionName()
        {
            // Needs an existing runner whose session info is available.
            return _runner.SessionInfo.Name;
        }

        [ContextMenu("Logout")]
        public async void Logout(bool isLogoutApi = true)
        {
            if (_playlistDataStorage != null && _playlistDataStorage.MusicPlayer != null)
            {
                _playlistDataStorage.MusicPlayer.StopCurrentPlayback();
            }

            if (isLogoutApi)
            {
                await _elrenexApi.LogoutFromCurrentSession();
            }

            // Each service client is checked for null, so a missing injection is skipped.
            _worldServiceClient?.ClearSessionCache();
            _interactionServiceClient?.ClearSessionCache();
            _profileServiceClient?.ClearSessionCache();
            _friendServiceClient?.ClearSessionCache();

            Elrenex.Shared.Utils.Constant.SetIsAutoLogin(false);
            // The runner shutdown is started without waiting, so it runs alongside the rest of the
            // teardown.
            Disconnect().Forget();

            Resources.UnloadUnusedAssets();
            
            DontDestroyKeeper.DestroyAll();
            _webSocketManager.CloseConnection();

            // Stored flags are reset and saved only after the logout scene has loaded.
            await Elrenex.Core.SceneLoader.ClientSceneLoader.Logout();
            Elrenex.Shared.Utils.Constant.SetActivePlayIntro(false);
            Elrenex.Shared.Utils.Constant.SetDeviceByCodeId(string.Empty);
            PlayerPrefs.Save();
            GlobalSettingsManager.SaveSettingsForCurrentUser();
            DontDestroyKeeper.DestroyOldCameraAsync();
            
            _reticleManager.SetControlMode(ReticleManager.ControlMode.MouseCursor, true);

        }

        [ContextMenu("LogoutContext")]
        public void LogoutContext()
        {
            Logout();
        }
        private void Update()
        {
            // Pressing Right Control logs out at any time; no build or scene condition guards it.
            if (Input.GetKeyDown(KeyCode.RightControl))
            {
                LogoutContext();
            }
        }
    }
}
