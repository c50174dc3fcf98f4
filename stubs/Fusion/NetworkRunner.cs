// Stand-in for Fusion's NetworkRunner: a plain in-process runner (sessions, spawning, callbacks, input, scenes) with no networking.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

        /// <summary>Sessions started in this process by a server, host, shared or single runner, by name.</summary>
        private static readonly Dictionary<string, NetworkRunner> Sessions = new Dictionary<string, NetworkRunner>();

        private readonly List<INetworkRunnerCallbacks> _callbacks = new List<INetworkRunnerCallbacks>();
        private readonly List<NetworkObject> _objects = new List<NetworkObject>();
        private readonly HashSet<NetworkObject> _spawned = new HashSet<NetworkObject>();
        private readonly List<PlayerRef> _players = new List<PlayerRef>();
        private readonly Dictionary<PlayerRef, NetworkRunner> _clients = new Dictionary<PlayerRef, NetworkRunner>();
        private readonly Dictionary<PlayerRef, object> _inputs = new Dictionary<PlayerRef, object>();
        private readonly Dictionary<NetworkBehaviour, Dictionary<string, object>> _rendered = new Dictionary<NetworkBehaviour, Dictionary<string, object>>();
        private readonly Dictionary<PlayerRef, HashSet<NetworkObject>> _alwaysInterested = new Dictionary<PlayerRef, HashSet<NetworkObject>>();
        private NetworkRunner _host;
        private int _lastPlayer;

        /// <summary>The stand-in's own, for the host: the scene a dedicated server in another process loads for its
        /// sessions (no runner here can tell it); a client whose session is not in this process loads it, as a
        /// Fusion client loads its server's scene. None: no scene.</summary>
        public static SceneRef RemoteServerScene;
        private bool _remote;
        private uint _lastObject;
        private int _tick;

        public bool ProvideInput { get; set; }
        public bool IsRunning { get; private set; }
        public GameMode GameMode { get; private set; }
        public PlayerRef LocalPlayer { get; private set; }
        public SessionInfo SessionInfo { get; private set; } = new SessionInfo();
        public INetworkSceneManager SceneManager { get; private set; }
        public float SimulationTime { get; private set; }

        public bool IsServer => IsRunning && (GameMode == GameMode.Server || GameMode == GameMode.Host || GameMode == GameMode.Single);
        public bool IsClient => IsRunning && !IsServer;
        public bool IsPlayer => IsRunning && GameMode != GameMode.Server;
        public bool IsSharedModeMasterClient => IsRunning && GameMode == GameMode.Shared && Session == this;
        public bool IsSceneAuthority => IsServer || IsSharedModeMasterClient;
        public bool IsConnectedToServer => IsRunning && GameMode == GameMode.Client && (_host != null || _remote);
        /// <summary>
        /// Fixed values in this stub: there is no resimulation, so every tick counts as forward and
        /// first, unlike Fusion, where clients resimulate ticks.
        /// </summary>
        public bool IsForward => true;
        public bool IsResimulation => false;
        public bool IsFirstTick => true;
        public Tick Tick => new Tick { Raw = _tick };
        /// <summary>
        /// This is the frame's delta, or 1/60 when that is zero, unlike Fusion, where it is the
        /// fixed tick length.
        /// </summary>
        public float DeltaTime => Time.deltaTime > 0f ? Time.deltaTime : 1f / 60f;
        public IEnumerable<PlayerRef> ActivePlayers => Session._players.ToArray();

        /// <summary>The runner that holds the session's objects: the host a client joined, else this one.</summary>
        private NetworkRunner Session => _host != null ? _host : this;

        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var callback in callbacks)
            {
                if (callback != null && !_callbacks.Contains(callback)) _callbacks.Add(callback);
            }
        }

        public void RemoveCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var callback in callbacks) _callbacks.Remove(callback);
        }

        private void Raise(Action<INetworkRunnerCallbacks> call)
        {
            foreach (var callback in _callbacks.ToArray())
            {
                try
                {
                    call(callback);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public async Task<StartGameResult> StartGame(StartGameArgs args)
        {
            await Task.Yield();
            if (IsRunning) return new StartGameResult { ShutdownReason = ShutdownReason.AlreadyRunning, ErrorMessage = "Runner is already running" };

            string name = string.IsNullOrEmpty(args.SessionName) ? Guid.NewGuid().ToString() : args.SessionName;
            Sessions.TryGetValue(name, out var existing);
            if (existing != null && !existing.IsRunning) Sessions.Remove(name);
            existing = existing != null && existing.IsRunning ? existing : null;

            var mode = args.GameMode == GameMode.AutoHostOrClient ? (existing != null ? GameMode.Client : GameMode.Host) : args.GameMode;
            if ((mode == GameMode.Server || mode == GameMode.Host || mode == GameMode.Single) && existing != null)
            {
                return new StartGameResult { ShutdownReason = ShutdownReason.GameIdAlreadyExists, ErrorMessage = $"Session {name} already exists" };
            }

            GameMode = mode;
            SceneManager = args.SceneManager ?? GetComponent<INetworkSceneManager>() ?? gameObject.AddComponent<NetworkSceneManagerDefault>();
            var events = GetComponent<NetworkEvents>();
            if (events != null) AddCallbacks(events);
            DontDestroyOnLoad(gameObject);

            bool joins = existing != null && (mode == GameMode.Client || mode == GameMode.Shared);
            if (joins)
            {
                _host = existing;
                SessionInfo = existing.SessionInfo;
            }
            else
            {
                Sessions[name] = this;
                SessionInfo = new SessionInfo
                {
                    Name = name,
                    Region = args.CustomPhotonAppSettings?.FixedRegion,
                    MaxPlayers = args.PlayerCount ?? 0
                };
            }
            IsRunning = true;

            if (joins)
            {
                LocalPlayer = _host.AddPlayer(this);
                Raise(c => c.OnConnectedToServer(this));
            }
            else
            {
                RegisterSceneObjects();
                if (mode != GameMode.Server) LocalPlayer = AddPlayer(this);
                // A client whose session is not in this process is connected to that server.
                _remote = mode == GameMode.Client && RemoteServerScene.IsValid;
                if (_remote) LoadScene(RemoteServerScene, LoadSceneMode.Single).GetAwaiter();
            }

            args.OnGameStarted?.Invoke(this);
            return new StartGameResult { ShutdownReason = ShutdownReason.Ok };
        }

        private PlayerRef AddPlayer(NetworkRunner runner)
        {
            var player = PlayerRef.FromEncoded(++_lastPlayer);
            _players.Add(player);
            _clients[player] = runner;
            SessionInfo.PlayerCount = _players.Count;
            if (runner != this) runner.LocalPlayer = player;
            Raise(c => c.OnPlayerJoined(this, player));
            if (runner != this) runner.Raise(c => c.OnPlayerJoined(runner, player));
            return player;
        }

        private void RemovePlayer(PlayerRef player)
        {
            if (!_players.Remove(player)) return;
            _clients.Remove(player);
            _inputs.Remove(player);
            _alwaysInterested.Remove(player);
            SessionInfo.PlayerCount = _players.Count;
            Raise(c => c.OnPlayerLeft(this, player));
            ForEachBehaviour<IPlayerLeft>(b => b.PlayerLeft(player));
        }

        public Task<StartGameResult> JoinSessionLobby(SessionLobby sessionLobby, string lobbyID = null)
        {
            // The session list holds only the running sessions of this process and is raised at
            // once, while Fusion gets it from its cloud lobby.
            var sessions = Sessions.Values.Where(r => r.IsRunning).Select(r => r.SessionInfo).ToList();
            Raise(c => c.OnSessionListUpdated(this, sessions));
            return Task.FromResult(new StartGameResult { ShutdownReason = ShutdownReason.Ok });
        }

        public async Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            await Task.Yield();
            if (!IsRunning) return;
            IsRunning = false;

            if (_host != null)
            {
                _host.RemovePlayer(LocalPlayer);
                _host = null;
            }
            else
            {
                if (Sessions.TryGetValue(SessionInfo.Name ?? string.Empty, out var registered) && registered == this) Sessions.Remove(SessionInfo.Name);
                foreach (var client in _clients.Values.Where(c => c != this).ToArray())
                {
                    client.Raise(c => c.OnDisconnectedFromServer(client, NetDisconnectReason.ByRemote));
                    _ = client.Shutdown(destroyGameObject, ShutdownReason.DisconnectedByPluginLogic);
                }
                foreach (var obj in _objects.ToArray())
                {
                    DespawnInternal(obj, _spawned.Contains(obj));
                }
                _players.Clear();
                _clients.Clear();
            }

            Raise(c => c.OnShutdown(this, shutdownReason));
            LocalPlayer = PlayerRef.None;
            if (destroyGameObject && this != null) Destroy(gameObject);
        }

        public void Disconnect(PlayerRef player)
        {
            if (_clients.TryGetValue(player, out var client) && client != this)
            {
                _ = client.Shutdown(true, ShutdownReason.DisconnectedByPluginLogic);
            }
            else
            {
                RemovePlayer(player);
            }
        }

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            // There is no authority check here, so a client runner spawns too, into its own object
            // list; in Fusion's host or server mode only the server can spawn.
            if (!IsRunning || prefab == null)
            {
                Debug.LogError($"[NetworkRunner] Cannot spawn {(prefab != null ? prefab.name : "<null>")}: runner is not running or prefab is null");
                return null;
            }

            var obj = Instantiate(prefab, position ?? Vector3.zero, rotation ?? Quaternion.identity);
            var objects = Attach(obj, inputAuthority ?? PlayerRef.None, true);
            onBeforeSpawned?.Invoke(this, obj);
            foreach (var attached in objects) CallSpawned(attached);
            return obj;
        }

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            return Spawn(prefab != null ? prefab.GetComponent<NetworkObject>() : null, position, rotation, inputAuthority, onBeforeSpawned);
        }

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) where T : SimulationBehaviour
        {
            var obj = Spawn(prefab != null ? prefab.GetComponent<NetworkObject>() : null, position, rotation, inputAuthority, onBeforeSpawned);
            return obj != null ? obj.GetComponent<T>() : null;
        }

        /// <summary>Gives the object and the network objects under it their runner, id and authority; returns them parent first.</summary>
        private List<NetworkObject> Attach(NetworkObject root, PlayerRef inputAuthority, bool spawned)
        {
            var attached = new List<NetworkObject>();
            foreach (var obj in root.GetComponentsInChildren<NetworkObject>(true))
            {
                if (obj.Runner != null) continue;
                obj.Runner = this;
                obj.Id = new NetworkId { Raw = ++_lastObject };
                obj.InputAuthority = inputAuthority;
                obj.StateAuthority = GameMode == GameMode.Server ? PlayerRef.None : LocalPlayer;
                obj.Behaviours = obj.GetComponentsInChildren<NetworkBehaviour>(true).Where(b => Owner(b) == obj).ToArray();
                for (int i = 0; i < obj.Behaviours.Length; i++)
                {
                    var behaviour = obj.Behaviours[i];
                    behaviour.Runner = this;
                    behaviour.Object = obj;
                    behaviour.Id = new NetworkBehaviourId { Object = obj.Id, Behaviour = i };
                    NetworkedState.InitCollections(behaviour);
                }
                _objects.Add(obj);
                if (spawned) _spawned.Add(obj);
                attached.Add(obj);
            }
            return attached;
        }

        private static NetworkObject Owner(Component component)
        {
            for (var t = component.transform; t != null; t = t.parent)
            {
                var obj = t.GetComponent<NetworkObject>();
                if (obj != null) return obj;
            }
            return null;
        }

        private void CallSpawned(NetworkObject obj)
        {
            foreach (var behaviour in obj.Behaviours)
            {
                try
                {
                    behaviour.Spawned();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                _rendered[behaviour] = new Dictionary<string, object>();
                NetworkedState.CallChangedRender(behaviour, _rendered[behaviour]);
            }
        }

        /// <summary>Network objects placed in the loaded scenes are attached and spawned, as Fusion does for scene objects.</summary>
        private void RegisterSceneObjects()
        {
            var found = FindObjectsByType<NetworkObject>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(o => o.Runner == null && (o.transform.parent == null || Owner(o.transform.parent) == null))
                .ToList();
            var attached = new List<NetworkObject>();
            foreach (var obj in found) attached.AddRange(Attach(obj, PlayerRef.None, false));
            foreach (var obj in attached) CallSpawned(obj);
        }

        public void Despawn(NetworkObject networkObject)
        {
            if (networkObject == null || networkObject.Runner != Session) return;
            Session.DespawnInternal(networkObject, true);
        }

        private void DespawnInternal(NetworkObject networkObject, bool destroy)
        {
            foreach (var obj in networkObject.GetComponentsInChildren<NetworkObject>(true).Reverse())
            {
                if (!_objects.Remove(obj)) continue;
                _spawned.Remove(obj);
                foreach (var behaviour in obj.Behaviours)
                {
                    try
                    {
                        behaviour.Despawned(this, false);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    _rendered.Remove(behaviour);
                }
                obj.Runner = null;
            }
            if (destroy) Destroy(networkObject.gameObject);
        }

        public bool TryFindObject(NetworkId id, out NetworkObject networkObject)
        {
            networkObject = Session._objects.FirstOrDefault(o => o.Id == id);
            return networkObject != null;
        }

        public bool TryFindBehaviour<T>(NetworkBehaviourId id, out T behaviour) where T : NetworkBehaviour
        {
            behaviour = null;
            if (TryFindObject(id.Object, out var obj) && id.Behaviour >= 0 && id.Behaviour < obj.Behaviours.Length)
            {
                behaviour = obj.Behaviours[id.Behaviour] as T;
            }
            return behaviour != null;
        }

        public bool TryGetInputForPlayer<T>(PlayerRef player, out T input) where T : struct, INetworkInput
        {
            if (Session._inputs.TryGetValue(player, out var value) && value is T t)
            {
                input = t;
                return true;
            }
            input = default;
            return false;
        }

        public NetworkSceneAsyncOp LoadScene(SceneRef sceneRef, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            Raise(c => c.OnSceneLoadStart(this));
            return SceneManager.LoadScene(this, sceneRef, loadSceneMode).Then(OnSceneLoaded);
        }

        public NetworkSceneAsyncOp LoadScene(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            Raise(c => c.OnSceneLoadStart(this));
            return SceneManager.LoadScene(this, sceneName, loadSceneMode).Then(OnSceneLoaded);
        }

        public NetworkSceneAsyncOp UnloadScene(SceneRef sceneRef)
        {
            return SceneManager.UnloadScene(this, sceneRef);
        }

        private void OnSceneLoaded()
        {
            if (!IsRunning) return;
            RegisterSceneObjects();
            Raise(c => c.OnSceneLoadDone(this));
            foreach (var client in _clients.Values.Where(c => c != this).ToArray()) client.Raise(c => c.OnSceneLoadDone(client));
        }

        public void SetPlayerAlwaysInterested(PlayerRef player, NetworkObject networkObject, bool alwaysInterested)
        {
            if (!_alwaysInterested.TryGetValue(player, out var set)) _alwaysInterested[player] = set = new HashSet<NetworkObject>();
            if (alwaysInterested) set.Add(networkObject);
            else set.Remove(networkObject);
        }

        /// <summary>
        /// These area-of-interest calls do nothing in this stub, unlike Fusion, where they set
        /// which objects a player receives.
        /// </summary>
        public void AddPlayerAreaOfInterest(PlayerRef player, Vector3 position, float radius) { }

        public void ClearPlayerAreaOfInterest(PlayerRef player) { }

        public void SetAreaOfInterestGrid(int x, int y, int z) { }

        public void SetAreaOfInterestCellSize(int size) { }

        /// <summary>
        /// Empty here, while in Fusion this adds the object to the local simulation or leaves it
        /// out.
        /// </summary>
        public void SetIsSimulated(NetworkObject networkObject, bool isSimulated) { }

        /// <summary>Each frame: gather the local player's input, then (on the runner that holds the session) run the network tick and render of every object.</summary>
        private void Update()
        {
            if (!IsRunning) return;
            _tick++;
            SimulationTime += DeltaTime;
            if (_host == null) ForEachBehaviour<IBeforeUpdate>(b => b.BeforeUpdate());

            // Input is gathered whenever there is a local player, whatever ProvideInput says,
            // unlike Fusion, which asks for input only when ProvideInput is true.
            if (LocalPlayer != PlayerRef.None)
            {
                var input = new NetworkInput();
                Raise(c => c.OnInput(this, input));
                if (input.Value != null) Session._inputs[LocalPlayer] = input.Value;
            }

            if (_host != null) return;

            // Exactly one forward tick runs per frame, with fixed arguments, unlike Fusion, which
            // runs as many fixed-rate ticks as elapsed time calls for and may resimulate.
            ForEachBehaviour<IBeforeAllTicks>(b => b.BeforeAllTicks(false, 1));
            ForEachBehaviour<IBeforeTick>(b => b.BeforeTick());
            ForEachBehaviour<NetworkBehaviour>(b => b.FixedUpdateNetwork());
            ForEachBehaviour<IAfterAllTicks>(b => b.AfterAllTicks(false, 1));
            ForEachBehaviour<NetworkBehaviour>(b =>
            {
                if (_rendered.TryGetValue(b, out var last)) NetworkedState.CallChangedRender(b, last);
                b.Render();
            });
        }

        /// <summary>Calls each active behaviour of the session's objects that is a T; an exception is logged, not thrown.</summary>
        private void ForEachBehaviour<T>(Action<T> call) where T : class
        {
            foreach (var obj in _objects.ToArray())
            {
                if (obj == null || obj.Runner != this) continue;
                foreach (var behaviour in obj.Behaviours)
                {
                    if (behaviour == null || !behaviour.isActiveAndEnabled || !(behaviour is T target)) continue;
                    try
                    {
                        call(target);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Always the default here, not the physics scene of the runner's Unity scene as in Fusion.
        /// </summary>
        public PhysicsScene GetPhysicsScene() => default;
    }
}
