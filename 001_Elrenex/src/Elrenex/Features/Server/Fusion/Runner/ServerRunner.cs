/*
 * Starts and runs a Photon Fusion dedicated server for one world and reports its lifecycle to a
 * backend over JSON-RPC. On Awake the world id is derived from the session name and the world's
 * data URL is fetched; an empty URL reports a shutdown instead of starting. Otherwise the runner
 * starts in Server mode, the in-game scene loads, start_world_success is reported, and the room
 * configuration object is spawned. Only then is the layout loader spawned, whose OnLoaded event
 * writes the resource count back into the room settings. Runner shutdown is reported as
 * shutdown_world, and every RPC shares one cancellation source that is cancelled on destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Addons.Physics;
using Fusion.Photon.Realtime;
using Fusion.Sockets;
using Newtonsoft.Json;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex.Core.Fusion.SceneLoader;
using Elrenex.Core.Localization;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.JsonRpc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Settings;
using Elrenex.Features.Server.Configs;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Elrenex.Features.Server.Sync;
using Elrenex.Service.Worlds;
using VContainer;

namespace Elrenex.Features.Server.Fusion.Runner
{
    public class ServerRunner : MonoBehaviour, INetworkRunnerCallbacks, IPublicFacingInterface
    {
        /// <summary>
        /// Link to the world's project data: it is filled from the world data URL in Awake, then
        /// may be replaced by the dedicated config's ProjectLink in StartDedicatedServer.
        /// </summary>
        [Header("LINK_LAYOUT_MODEL")]
        public string LinkProjectFile;
        [SerializeField] private NetworkObject _layoutModelLoaderPrefab;
        [SerializeField] NetworkRunner _runner;
        [SerializeField] ServerSpawner _spawner;
        [SerializeField] ServerSceneLoader _sceneLoader;
        [SerializeField] NetworkObject _roomConfigsPrefab;
        [SerializeField] private string _customElrenexWorldType;
        [SerializeField] private NetworkEvents _networkEvents;
        [SerializeField] private string _assetPath;
        [SerializeField] private bool _isUserHome;

        /// <summary>
        /// Read only when running in the editor, where it supplies the world id and the user-home
        /// flag instead of the dedicated server config.
        /// </summary>
        [Inject][SerializeField] ElrenexNetworkConfig _elrenexNetworkConfig;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private VrWorldApiHelper _vrWorldApiHelper;
        [Inject] JsonRpcClient _jsonRpcClient;
        [SerializeField] private string _sessionName;
        [Inject] PlaylistDataStorage _playlistDataStorage;
        /// <summary>
        /// The session name up to its first underscore, used as the room id and for the playlist
        /// lookup.
        /// </summary>
        [SerializeField] private string _currentWorldId;
        
        private async void Awake()
        {
            _sessionName = GetSessionName();
            _currentWorldId = _sessionName;
            // A session name like "w1_2" gives world id "w1", and a name without an underscore is
            // used whole.
            if (_sessionName.Contains("_"))
            {
                _currentWorldId = _sessionName.Split('_')[0];
            }

            (string, string) worldData = await _vrWorldApiHelper.GetWorldDataURL(_currentWorldId, true);
            // Only the first element, the URL, is kept. If it is empty the backend is told the
            // world shut down and no server is started.
            LinkProjectFile = worldData.Item1;
            if (string.IsNullOrEmpty(LinkProjectFile))
            {
                await SendShutdownCommand();
                return;
            }

            // StartCustomServerTest is async void, so Awake returns without waiting for the server
            // to start.
            StartCustomServerTest();
        }

        private async void StartCustomServerTest()
        {
            // The layout loader is spawned only after the runner has started and the room config
            // exists, because spawning needs a running runner and SpawnRoomConfig subscribes the
            // OnLoaded handler that this loader's result feeds.
            await StartDedicatedServer();
            SpawnLayoutLoader();
        }

        private void SpawnLayoutLoader()
        {
            _runner.Spawn(_layoutModelLoaderPrefab);
        }

        /// <summary>
        /// Shared by every SendJsonRpc call and assigned only here, so once it is cancelled in
        /// OnDestroy any later call is cancelled as well.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new();

        private void CancelSendJson()
        {
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                Debug.LogWarning("[SEVER] Cancel SendJsonRPC");
                _cancellationTokenSource?.Cancel();
            }
        }

        private void OnDestroy()
        {
            // LayoutModelLoader.OnLoaded is static, so the handler must be removed or the event
            // would keep calling into this destroyed component.
            LayoutModelLoader.OnLoaded -= SetResourcesCount;
            CancelSendJson();
        }

        private async UniTask<string> SendJsonRpc(string method, object paramsData)
        {
            // The token is passed to the client and also attached to the awaited task, so the
            // caller stops waiting when the source is cancelled.
            return await _jsonRpcClient.SendJsonRpc(method, paramsData, _cancellationTokenSource)
                .AttachExternalCancellation(_cancellationTokenSource.Token);
        }

        private async Task StartDedicatedServer()
        {
            // Both values are resolved again here. GetProjectFile falls back to the URL that Awake
            // stored in LinkProjectFile.
            _sessionName = GetSessionName();
            LinkProjectFile = GetProjectFile();
            LogHelper.LogWarning($"[SERVER] Start with _sessionName {_sessionName} | Project_link: {LinkProjectFile}");
            // The room is started with a capacity of 100 players.
            await StartGame(_sessionName, 100);
            // The spawner and the room config need the runner, so they are set up only after
            // StartGame has finished.
            _spawner.NetworkRunner = _runner;
            SpawnRoomConfig();
            InGameLifeTimeScope.Instance.InGamePresenter.IsServer = true;
        }

        private FusionAppSettings BuildCustomAppSetting(string region)
        {
            // Works on a copy, so changing the name server or region never alters the global
            // Photon settings. A region such as "EU" becomes "eu".
            var appSettings = PhotonAppSettings.Global.AppSettings.GetCopy();
            appSettings.UseNameServer = true;
            if (!string.IsNullOrEmpty(region))
            {
                appSettings.FixedRegion = region.ToLower();
            }

            return appSettings;
        }

        [ContextMenu("Clear cache")]
        public void ClearCache()
        {
            if (Caching.ClearCache())
            {
                LogHelper.Log("ClearCache Ok !!!!!!!");
            }
        }

        private void SpawnRoomConfig()
        {
            CreateRoomSettingController(_currentWorldId, new RoomLayoutData());
            // The layout is loaded after this (SpawnLayoutLoader): the room's settings take its resource count then.
            LayoutModelLoader.OnLoaded += SetResourcesCount;
        }

        private void SetResourcesCount(RoomLayoutData roomData)
        {
            // Finds the controller spawned in CreateRoomSettingController and replaces its
            // placeholder resource count with the loaded layout's count. The modified settings are
            // assigned back through the RoomSettings property.
            var room = FindObjectOfType<RoomSettingsController>();
            var roomSettings = room.RoomSettings;
            roomSettings.ResourcesCount = roomData.CalculateResourcesCount();
            room.RoomSettings = roomSettings;
        }

        private string GetSessionName()
        {
            // Outside the editor the session name comes from the dedicated server config. In the
            // editor it comes from the injected network config.
            if (!GlobalHelper.IsEditor())
            {
                return DedicatedServerConfig.Resolve().SessionName;
            }
            return _elrenexNetworkConfig.FusionConfigInfo.worldId;
        }

        private string GetRegion()
        {
            if (!GlobalHelper.IsEditor())
            {
                return DedicatedServerConfig.Resolve().Region;
            }
            // An empty region makes StartGame keep the global app settings unchanged.
            return string.Empty;
        }
        private string GetProjectFile()
        {
            // The config's ProjectLink wins when it is set. Inside the editor LinkProjectFile is
            // returned regardless.
            var projectFile = DedicatedServerConfig.Resolve().ProjectLink;
            if (string.IsNullOrEmpty(projectFile))
            {
                projectFile = this.LinkProjectFile;
            }
            if (!GlobalHelper.IsEditor())
            {
                return projectFile;
            }
            return LinkProjectFile;
        }
        
        private bool GetUserHome()
        {
            if (!GlobalHelper.IsEditor())
            {
                return DedicatedServerConfig.Resolve().IsUserHome;
            }
            return _elrenexNetworkConfig.FusionConfigInfo.isUserHome;
        }
        private string GetCustomPublicAddress()
        {
            if (!GlobalHelper.IsEditor())
            {
                // In the editor a fixed public address and port 27017 are used in place of the
                // dedicated config values.
                return DedicatedServerConfig.Resolve().PublicIP;
            }
            return "203.0.113.10";
        }

        private ushort GetCustomPort()
        {
            if (!GlobalHelper.IsEditor())
            {
                return DedicatedServerConfig.Resolve().Port;
            }
            return 27017;
        }


        private async UniTask StartGame(string sessionName, int? playerCount)
        {
            // Adds a fresh scene manager component for each start and registers this object and
            // the NetworkEvents component for runner callbacks before the runner starts, so no
            // early callback is missed.
            var sceneManager = gameObject.AddComponent<NetworkSceneManagerDefault>();
            _runner.AddCallbacks(this);
            _runner.AddCallbacks(_networkEvents);
            var region = GetRegion();
            var photonAppSettings = PhotonAppSettings.Global.AppSettings.GetCopy();
            if (!string.IsNullOrEmpty(region))
            {
                photonAppSettings = BuildCustomAppSetting(region);
            }

            // PlayerCount becomes 1 when the count is null or not positive, so the 100 passed by
            // StartDedicatedServer stays 100. The server binds to the configured port on any local
            // address and advertises the public address with NAT punchthrough off.
            StartGameResult startGameResult = await _runner.StartGame(new StartGameArgs
            {
                GameMode = GameMode.Server,
                SceneManager = sceneManager,
                Scene = CurrentSceneInfo(),
                SessionName = sessionName,
                PlayerCount = playerCount > 0 ? playerCount : 1,
                Address = NetAddress.Any(GetCustomPort()),
                CustomPublicAddress = NetAddress.CreateFromIpPort(GetCustomPublicAddress(), GetCustomPort()),
                DisableNATPunchthrough = true
                ,CustomPhotonAppSettings = photonAppSettings
            });

            // On success the in-game scene is loaded before the backend is told the world started.
            // The playlist and area-of-interest setup follow.
            if (startGameResult.Ok)
            {
                LogHelper.Log("=================== >>>>>>>>>>  StartGame OK <<<<<<<<<< ===================");
                _sceneLoader.SetServerRunner(_runner);
                await _sceneLoader.LoadSceneAsync(SceneType.IN_GAME, LoadSceneMode.Single);
                await SendJsonRpc("start_world_success", new { worldId = _sessionName, success = true, playerCount = playerCount});
                InitWorldPlaylist();
                ConfigAreaInterestSize(_runner);
            }
            else
            {
                LogHelper.Log($"Reason {startGameResult.ShutdownReason} /n Message {startGameResult.ErrorMessage}");
                // A failed start is still reported to the backend, with success set to false.
                await SendJsonRpc("start_world_success", new { worldId = _sessionName, success = false });
            }
        }

        private void ConfigAreaInterestSize(NetworkRunner runner)
        {
            if (!runner)
                return;

            // A 64×64×64 grid of 4-unit cells spans 256 units along each axis.
            runner.SetAreaOfInterestGrid(64, 64, 64);
            runner.SetAreaOfInterestCellSize(4);
        }

        private async void InitWorldPlaylist()
        {
            // A null or empty playlist spawns no audio manager.
            var playlist = await _playlistDataStorage.GetPublicPlayListDataByWorld(_currentWorldId);
            if (playlist != null)
            {
                Debug.LogWarning($"[SERVER] Found {playlist.Count} PlayList in worldID {_currentWorldId}");
                if (playlist.Count > 0)
                {
                    _spawner.SpawnNetworkAudioManager(playlist);
                }
            }
        }

        private async void ParseRoomData(string roomId, string roomTemplateDataUrl)
        {
            try
            {
                // Any failure while reading the layout file is logged, and the application quits
                // with exit code 1.
                string filePath = roomTemplateDataUrl + "/layoutModel.json";
                LogHelper.Log("LAYOUT file: " + filePath);
                var jsonContent = File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                LogHelper.LogError("[ParseRoomData]: " + e);
                QuitApplication("Load room config failed!", 1);
            }
        }

        /// <summary>
        /// Spawn room config + RoomSettingsController
        /// </summary>
        private void CreateRoomSettingController(string worldId, RoomLayoutData roomData)
        {
            // Called with an empty RoomLayoutData, so the initial resource count comes from an
            // empty layout until SetResourcesCount replaces it.
            var resourcesCount = roomData.CalculateResourcesCount();
            var roomSettingsData = new RoomSettingsData
            {
                RoomID = worldId,
                RoomName = worldId,
                ResourcesCount = resourcesCount
            };
            _runner.Spawn(_roomConfigsPrefab).GetComponent<RoomSettingsController>().RoomSettings = roomSettingsData;
        }

        private void QuitApplication(string message, int code)
        {
            LogHelper.LogWarning(message);
            Application.Quit(code);
        }
        
        protected virtual NetworkSceneInfo CurrentSceneInfo()
        {
            var activeScene = SceneManager.GetActiveScene();
            var sceneRef = default(SceneRef);

            // A scene outside the build settings leaves sceneRef invalid, so an empty
            // NetworkSceneInfo is returned and no scene is added.
            if (activeScene.buildIndex < 0 || activeScene.buildIndex >= SceneManager.sceneCountInBuildSettings)
            {
                LogHelper.LogError("Current scene is not part of the build settings");
            }
            else
            {
                sceneRef = SceneRef.FromIndex(1);
            }

            var sceneInfo = new NetworkSceneInfo();
            if (sceneRef.IsValid)
            {
                sceneInfo.AddSceneRef(sceneRef, LoadSceneMode.Single);
            }
		
            return sceneInfo;
        }
        #region INetworkRunnerCallbacks
        /// <summary>
        /// The interface requires every callback. Those left empty ignore the event on this server.
        /// </summary>
        public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
        {
        }

        public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
        {
        }
        
        #region PlayerEvents
        
        public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
        {

        }

        public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
        {
        }

        #endregion
    
        #region MatchLifeEvents
        public void OnInput(NetworkRunner runner, NetworkInput input)
        {
        }

        public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input)
        {
        }

        /// <summary>
        /// Bắt sự kiện Runner shutdown
        /// </summary>
        /// <param name="runner"></param>
        /// <param name="shutdownReason"></param>
        public async void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
        {
            LogHelper.LogWarning($"ShutdownReason {shutdownReason}");
            // The backend is told the world shut down whatever the shutdown reason.
            await SendShutdownCommand();
        }

        public async Task SendShutdownCommand()
        {
            await SendJsonRpc("shutdown_world", new { success = true, worldId = _sessionName });
        }

      
        
        #endregion
        
        #region ClientCallbacks

        public async void OnConnectedToServer(NetworkRunner runner)
        {
        }

        public void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason)
        {

        }

        public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token)
        {
            LogHelper.LogWarning($"OnConnectRequest ");
        }

        public void OnConnectFailed(NetworkRunner runner, global::Fusion.Sockets.NetAddress remoteAddress, NetConnectFailedReason reason)
        {
            LogHelper.LogWarning($"OnConnectFailed with reason : {reason}");
        }

        public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
        #endregion

        #region Session events
        public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
        {
        }

        #endregion

        #region others
        public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data)
        {
        }

        public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken)
        {
        }

        public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ArraySegment<byte> data)
        {
        }

        public void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress)
        {
        }

        public void OnSceneLoadDone(NetworkRunner runner)
        {
        }

        public void OnSceneLoadStart(NetworkRunner runner)
        {
        }
        #endregion
        #endregion

        /// <summary>
        /// Shutting the runner down raises OnShutdown, which sends shutdown_world.
        /// </summary>
        public async void ShutdownServer()
        {
            await _runner.Shutdown();
        }
        
        public async void ShutdownServer(NetworkRunner runner)
        {
            await runner.Shutdown();
        }
    }
}
