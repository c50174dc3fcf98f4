/*
 * Connects a client NetworkRunner to a custom Fusion session lobby so it receives the room list
 * without joining a session. Start registers this object for runner callbacks, then awaits the
 * lobby join and logs the result. Every other callback is empty. Each session list update is
 * stored in the static listLatestRoomInfo and forwarded through the static OnListSessionInfoRoom,
 * so other code can read the last list or subscribe without a reference to the runner.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Photon.Realtime;
using Fusion.Sockets;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Shared.Config.Network;
using UnityEngine;
using VContainer;

namespace Elrenex.Core.Fusion.Runner
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SubClientRunner : MonoBehaviour, INetworkRunnerCallbacks
    {
        [Inject][SerializeField] private ElrenexNetworkConfig _elrenexNetworkConfig;
        [SerializeField] private NetworkRunner _networkRunner;
        /// <summary>
        /// Static, so all instances share it; the assignment below stores the runner's list
        /// reference rather than copying it.
        /// </summary>
        public static List<SessionInfo> listLatestRoomInfo = new List<SessionInfo>();
        /// <summary>
        /// Subscribers receive the same list instance that is stored in listLatestRoomInfo.
        /// </summary>
        public static Action<List<SessionInfo>> OnListSessionInfoRoom;

        #region INetworkRunnerCallbacks

        /// <summary>
        /// The interface requires these callbacks; this runner acts only on session list updates.
        /// </summary>
        public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
        {
        }

        public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
        {
        }

        public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
        {
        }

        public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
        {
        }

        public void OnInput(NetworkRunner runner, NetworkInput input)
        {
        }

        public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input)
        {
        }

        public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
        {
        }

        public void OnConnectedToServer(NetworkRunner runner)
        {
        }

        public void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason)
        {
        }

        public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token)
        {
        }

        public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason)
        {
        }

        public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message)
        {
        }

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

        private async void Start()
        {
            // The serialized reference is replaced by the runner on this GameObject, so this
            // component must sit beside a NetworkRunner.
            _networkRunner = GetComponent<NetworkRunner>();
            // Callbacks are registered before the join, so the first session list update reaches
            // OnSessionListUpdated.
            _networkRunner.AddCallbacks(this);

            // Start returns to Unity at this await, and the result is handled when the join
            // completes.
            StartGameResult joinLobbyRs = await _networkRunner.JoinSessionLobby(SessionLobby.Custom,
                _elrenexNetworkConfig.FusionConfigInfo.LobbyName);
            // A failed join is only logged and not retried, so the stored room list keeps its
            // previous value.
            if (joinLobbyRs.Ok)
            {
                LogHelper.Log("SubClientRunner joined to lobby " + _elrenexNetworkConfig.FusionConfigInfo.LobbyName);
            }
            else
            {
                LogHelper.LogError("Join lobby failed !!! " + joinLobbyRs.ErrorMessage);
            }
        }

        #region NetworkRunnerCallback

        public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
        {
            // The whole list is replaced each time, so an empty update clears the rooms seen by
            // readers.
            listLatestRoomInfo = sessionList;
            OnListSessionInfoRoom?.Invoke(sessionList);
        }
        #endregion

    }
}
