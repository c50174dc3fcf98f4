/*
 * Keeps the room's player list on the state-authority peer, picks which player holds control
 * authority, reports joins, quits and the player count to a master server over JSON-RPC, and shuts
 * the server down once the room has stayed empty for about 30 seconds. Each non-authority peer
 * sends its profile to the authority through an RPC when it spawns. The authority stores that
 * profile under the sending PlayerRef, recomputes control authority and notifies the master
 * server. One cancellation source is shared by the count loop and every master-server call, and it
 * is cancelled on destroy or quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fusion;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.JsonRpc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Settings;
using Elrenex.Features.Server.Fusion.Runner;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.IN_GAME)]
    public class UsersRoomManager : NetworkBehaviour, IPlayerLeft
    {
        [Inject] private JsonRpcClient _jsonRpcClient;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private VrWorldApiHelper _vrWorldApiHelper;
        /// <summary>
        /// Only the state authority assigns this; a replicated change runs
        /// OnControlAuthorityChanged on each peer, which raises OnChangeControlAuthority with the
        /// new value.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnControlAuthorityChanged))] public PlayerRef ControlAuthority { get; private set; }
        public event Action<PlayerRef> OnChangeControlAuthority;
        public void OnControlAuthorityChanged() => OnChangeControlAuthority?.Invoke(ControlAuthority);
        private const float NOTIFY_INTERVAL = 10f;
         /// <summary>
         /// Keyed by the PlayerRef that sent RPC_AddPlayer, not by user id. Entries are added only
         /// on the authority.
         /// </summary>
         private Dictionary<PlayerRef, UserInWorldInfo> _dicPlayerByUserId = new();

         public override void Spawned()
         {
             // A client announces itself and stops here. The authority starts the count loop and,
             // with no players yet, starts the empty-room countdown at once.
             if (!HasStateAuthority)
             {
                 //send new user request
                 var profileData =
                     FindAnyObjectByType<ClientDataStorage>().PlayerProfile;
                 // ConnectedTicks is left unset here; the authority stamps it on arrival.
                 var newUser = new UserInWorldInfo
                 {
                     UserId = profileData.UserId,
                     DisplayName = profileData.NickName
                 };
                 Debug.LogWarning(
                     $">>>>>>>>>>>>>> [WORLD_MANAGER] New user with Id = {newUser.UserId} DisplayName = {profileData.NickName}");
                 RPC_AddPlayer(newUser);
                 return;
             }

             NotifyCcuRoutine();
             StartShutDownRequestWhenRoomEmpty();
         }

        private bool IsRoomOwner(PlayerRef player)
        {
            var ownerId = _vrWorldApiHelper.OwnerId;
            // Compares the stored user id's string form with the helper's OwnerId, and returns
            // false for an untracked player.
            return _dicPlayerByUserId.TryGetValue(player, out var info) && info.UserId.ToString() == ownerId;
        }

        /// <summary>
        /// Chooses the world owner if one is present, otherwise the player with the smallest
        /// ConnectedTicks, meaning the earliest to join. For example, A joined at 100 and B at 50,
        /// neither is the owner, so B is chosen. An empty list yields PlayerRef.None.
        /// </summary>
        private void UpdateControlAuthority()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            var owner = PlayerRef.None;

            var nearestPlayer = PlayerRef.None;
            // Starting at MaxValue lets the first entry always win the first comparison.
            var longestConnectedTicks = long.MaxValue;
            foreach (var pair in _dicPlayerByUserId)
            {
                if (IsRoomOwner(pair.Key))
                {
                    owner = pair.Key;
                }

                if (pair.Value.ConnectedTicks < longestConnectedTicks)
                {
                    longestConnectedTicks = pair.Value.ConnectedTicks;
                    nearestPlayer = pair.Key;
                }
            }

            var newControlAuthority = PlayerRef.None;
            if (owner != PlayerRef.None)
            {
                newControlAuthority = owner;
            }
            else
            {
                newControlAuthority = nearestPlayer;
            }

            // The value is written only when it differs, so the log line marks real changes.
            if (ControlAuthority != newControlAuthority)
            {
                ControlAuthority = newControlAuthority;
                Debug.LogWarning($"[WORLD_MANAGER] ControlAuthority Changed to {ControlAuthority.ToString()}");
            }
        }

         /// <summary>
         /// Runs on the state authority for any sender, and info.Source identifies the player. Any
         /// pending shutdown countdown is stopped first. TryAdd ignores a second add for the same
         /// PlayerRef, which keeps the original connect time.
         /// </summary>
         [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
         public async void RPC_AddPlayer(UserInWorldInfo newUser, RpcInfo info = default)
        {
            CancelShutDownRequest();
            LogHelper.LogWarning($"[WORLD_MANAGER] Added player {newUser.UserId} | Name: {newUser.DisplayName}");
            newUser.ConnectedTicks = DateTime.Now.Ticks;
            _dicPlayerByUserId.TryAdd(info.Source, newUser);
            UpdateControlAuthority();

            // ccu is the count after this player was added.
            await SendJsonRpcToMasterServer("join_world",
                new
                {
                    isServer = true, session = Runner.SessionInfo.Name, userId = newUser.UserId.ToString(),
                    displayName = newUser.DisplayName.ToString(), ccu = _dicPlayerByUserId.Count
                });
        }

        public async void RemovePlayer(PlayerRef player)
        {
            // Untracked players return here, so quit_world is sent at most once for each entry.
            if (!_dicPlayerByUserId.Remove(player, out var info))
            {
                return;
            }

            UpdateControlAuthority();

            // Integer division truncates. For example, a difference of 1,234,567,890 ticks divided
            // by 10,000,000 gives 123 seconds.
            long secondsConnected = (DateTime.Now.Ticks - info.ConnectedTicks) / TimeSpan.TicksPerSecond;
            var request =
                new
                {
                    isServer = true, session = Runner.SessionInfo.Name, userId = info.UserId.ToString(),
                    displayName = info.DisplayName.ToString(), ccu = _dicPlayerByUserId.Count,
                    playtime = secondsConnected
                };
            LogHelper.LogWarning(
                $"[WORLD_MANAGER] UserId {request.userId} | Played {request.playtime} seconds | quit world {request.session}");
            await SendJsonRpcToMasterServer("quit_world", request);
            // Runs only after the master call finishes, and the countdown starts only if the room
            // is now empty.
            StartShutDownRequestWhenRoomEmpty();
        }

        /// <summary>
        /// Returns null when there is no client or the call is cancelled. Other exceptions are not
        /// caught here. The token also goes to AttachExternalCancellation, so the await ends on
        /// cancel even if the call itself keeps running.
        /// </summary>
        private async UniTask<string> SendJsonRpcToMasterServer(string method, object parameters)
        {
            string response = null;
            try
            {
                if (_jsonRpcClient == null)
                {
                    return default;
                }
                response = await _jsonRpcClient
                    .SendJsonRpc(method, parameters, _cancellationTokenSource)
                    .AttachExternalCancellation(_cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }

            return response;
        }

        public void PlayerLeft(PlayerRef player)
        {
            // Only the authority tracks players, so only it removes them.
            if (HasStateAuthority)
            {
                RemovePlayer(player);
            }
        }

        #region NotifyCCU

        /// <summary>
        /// Sends a count at once and then every 10 seconds (NOTIFY_INTERVAL × 1000 = 10000 ms) on
        /// Update timing, using scaled time. The loop ends when the shared source is cancelled.
        /// </summary>
        private async void NotifyCcuRoutine()
        {
            try
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    // This call is not awaited, so a slow reply does not push back the next tick.
                    SendCcuStatus();
                    await UniTask.Delay((int)(NOTIFY_INTERVAL * 1000), false, PlayerLoopTiming.Update,
                        _cancellationTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Once cancelled it is never replaced, so every later master call returns null.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        private async void SendCcuStatus()
        {
            await SendJsonRpcToMasterServer("vrworld_ccu", new
            {
                ccu = _dicPlayerByUserId.Count,
                timestamp = DateTime.Now.Ticks,
                session = Runner.SessionInfo.Name
            });
        }

        private void OnDestroy()
        {
            CancelStatusInterval();
        }

        private void OnApplicationQuit()
        {
            CancelStatusInterval();
        }

        private void CancelStatusInterval()
        {
            // Both OnDestroy and OnApplicationQuit call this, and the check skips a second Cancel.
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource?.Cancel();
            }
        }

        #endregion

        #region Shutdown if not user in room

        /// <summary>
        /// Stops every coroutine on this behaviour; here that is only the shutdown countdown.
        /// </summary>
        private void CancelShutDownRequest() => StopAllCoroutines();

        private void StartShutDownRequestWhenRoomEmpty()
        {
            // Unity cannot start a coroutine on an inactive GameObject.
            gameObject.SetActive(true);
            if (_dicPlayerByUserId.Count == 0)
            {
                // Clears control authority and restarts the countdown from its full length.
                ControlAuthority = PlayerRef.None;
                CancelShutDownRequest();
                StartCoroutine(CreateShutDownRequestWhenRoomEmpty());
            }
        }

        private System.Collections.IEnumerator CreateShutDownRequestWhenRoomEmpty()
        {
            // The loop makes 30 waits of one second each, so shutdown comes about 30 seconds after
            // the room empties. A single WaitForSeconds instance is reused for every wait.
            float timer = 30f;
            LogHelper.LogWarning("[UserRoomManager] ROOM Empty CountDown for shutdown in " + timer);
            var waitFor1Seconds = new WaitForSeconds(1f);
            while (timer > 0f)
            {
                yield return waitFor1Seconds;
                timer--;
            }

            ShutdownServer();
        }

        private async void ShutdownServer()
        {
            // Nothing happens unless this peer is the authority and a ServerRunner sits on the
            // Runner's GameObject.
            if (HasStateAuthority && Runner.TryGetComponent(out ServerRunner runner))
            {
                LogHelper.LogWarning("[UserRoomManager] ROOM Empty shutdown server !!!");
                await runner.SendShutdownCommand();
            }
        }

        #endregion
    }
}
