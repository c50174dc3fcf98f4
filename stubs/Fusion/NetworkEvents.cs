// Stand-in for Fusion's NetworkEvents: the runner's callbacks as UnityEvents.
using System;
using System.Collections.Generic;
using Fusion.Sockets;
using UnityEngine;
using UnityEngine.Events;

namespace Fusion
{
    public class NetworkEvents : MonoBehaviour, INetworkRunnerCallbacks
    {
        public UnityEvent<NetworkRunner, PlayerRef> PlayerJoined = new UnityEvent<NetworkRunner, PlayerRef>();
        public UnityEvent<NetworkRunner, PlayerRef> PlayerLeft = new UnityEvent<NetworkRunner, PlayerRef>();
        public UnityEvent<NetworkRunner, NetworkInput> OnInput = new UnityEvent<NetworkRunner, NetworkInput>();
        public UnityEvent<NetworkRunner> OnConnectedToServer = new UnityEvent<NetworkRunner>();
        public UnityEvent<NetworkRunner, ShutdownReason> OnShutdown = new UnityEvent<NetworkRunner, ShutdownReason>();
        public UnityEvent<NetworkRunner> OnSceneLoadDone = new UnityEvent<NetworkRunner>();

        void INetworkRunnerCallbacks.OnPlayerJoined(NetworkRunner runner, PlayerRef player) => PlayerJoined.Invoke(runner, player);
        void INetworkRunnerCallbacks.OnPlayerLeft(NetworkRunner runner, PlayerRef player) => PlayerLeft.Invoke(runner, player);
        void INetworkRunnerCallbacks.OnInput(NetworkRunner runner, NetworkInput input) => OnInput.Invoke(runner, input);
        void INetworkRunnerCallbacks.OnConnectedToServer(NetworkRunner runner) => OnConnectedToServer.Invoke(runner);
        void INetworkRunnerCallbacks.OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) => OnShutdown.Invoke(runner, shutdownReason);
        void INetworkRunnerCallbacks.OnSceneLoadDone(NetworkRunner runner) => OnSceneLoadDone.Invoke(runner);
        /// <summary>
        /// The callbacks from here on are dropped in this stub, while Fusion's NetworkEvents also
        /// forwards each of them to a UnityEvent of its own.
        /// </summary>
        void INetworkRunnerCallbacks.OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
        void INetworkRunnerCallbacks.OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
        void INetworkRunnerCallbacks.OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }
        void INetworkRunnerCallbacks.OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason) { }
        void INetworkRunnerCallbacks.OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
        void INetworkRunnerCallbacks.OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason) { }
        void INetworkRunnerCallbacks.OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
        void INetworkRunnerCallbacks.OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList) { }
        void INetworkRunnerCallbacks.OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) { }
        void INetworkRunnerCallbacks.OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }
        void INetworkRunnerCallbacks.OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ArraySegment<byte> data) { }
        void INetworkRunnerCallbacks.OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress) { }
        void INetworkRunnerCallbacks.OnSceneLoadStart(NetworkRunner runner) { }
    }
}
