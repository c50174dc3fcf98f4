/*
 * Keeps a newly spawned player frozen until its client has finished loading content, then returns
 * it to its spawn point; it also resets the player whenever it falls too fast. On the state
 * authority, Spawned makes the rigidbody kinematic and turns off gravity. On other peers, Spawned
 * waits for the world template (only when the room has terrain) and for all downloads, then RPCs
 * the state authority. That RPC unfreezes the body and raises IsNeedResetPosition, then
 * IsDownloadFinished three seconds later. FixedUpdateNetwork reacts to the flag, or to vertical
 * velocity below -300, by having the state authority broadcast the spawn position.
 */
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Addons.KCC;
using Elrenex._App.Features.SERVER.SETUP_OBJECT_SYNC.Scripts.ChildComponent;
using Elrenex.Core.Download;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Manager;
using Elrenex.Shared.VContainer;
using System;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.Network.Player
{
    [Injectable(Scope.CLIENT_ROOT)]
    public partial class PlayerRootTransformSetter : NetworkBehaviour
    {
        [SerializeField] private KCC _playerKcc;
        /// <summary>
        /// Set by the download RPC or the context-menu test; cleared in FixedUpdateNetwork after
        /// one reset.
        /// </summary>
        [Networked] private NetworkBool IsNeedResetPosition { get; set; }
        [Networked] public NetworkBool IsDownloadFinished { get; set; }
        public Vector3 SpawnedPositon => _spawnedPositon;
        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        /// <summary>
        /// A vertical velocity below this, for example -350, counts as falling and triggers a reset
        /// to the spawn position.
        /// </summary>
        private const float FallingVelocityThreshold = -300f;
        [SerializeField] private PlayerKCCOffset _playerKccOffset;
        [Inject] private IDownloadManager _downloadManager;

        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                FrezzePlayer(true);
                return;
            }

            SetPlayerPos();
        }
        bool IsHaveTerrain()
        {
            bool isHaveTerrain = (bool)InGameLifeTimeScope.Instance.InGamePresenter.GetManager<InGameDataManager>().RoomSettingsController.RoomSettings.IsHaveTerrain;
            return isHaveTerrain;
        }
        async void SetPlayerPos()
        {
            //If don't have Terrain No need wait until world template downloaded
            if (IsHaveTerrain())
            {
                await WorldTemplateSyncObjectNetwork.CompletionSignal.Task;
            }
            // Runs after the template wait, so both waits must finish before the state authority
            // is told.
            await _downloadManager.WaitForAllDownloadsToComplete();
            OnDownloadingFinished(true);
           
        }
        private void OnDownloadingFinished(bool isDone)
        {
            RPC_SetDownloadFinished(isDone);
        }

        /// <summary>
        /// Only the input authority may send this, and it executes on the state authority.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        async private void RPC_SetDownloadFinished(bool isDone)
        {

            LogHelper.LogWarning("RPC_SetDownloadFinished");
            IsNeedResetPosition = isDone;
            FrezzePlayer(false);
            // IsDownloadFinished becomes true 3000 ms after unfreezing, later than
            // IsNeedResetPosition.
            await UniTask.Delay(3000);
            IsDownloadFinished = true;
        }
        public override void FixedUpdateNetwork()
        {
            if (_playerKcc.Data.RealVelocity.y < FallingVelocityThreshold || (bool)IsNeedResetPosition)
            {
                if (HasStateAuthority)
                {
                    LogHelper.Log($" Falling   {_playerKcc.Data.RealVelocity.y < FallingVelocityThreshold}");
                    // InvokeLocal is false, so the state authority does not run ResetPosition from
                    // this call itself; the other peers do.
                    RPC_ResetSpawnedPosition(_spawnedPositon);
                }

                IsNeedResetPosition = false;
            }
        }

        public void SetPlayerPosition(Vector3 spawnPosition)
        {
            // Stores the position that every later reset sends.
            _spawnedPositon = spawnPosition;
        }
        [Rpc(RpcSources.StateAuthority, RpcTargets.All, InvokeLocal = false)]
        private void RPC_ResetSpawnedPosition(Vector3 spawnedPosition)
        {
            LogHelper.LogWarning("Server set Player spawner " + spawnedPosition);
            _playerKccOffset.ResetPosition(spawnedPosition);
        }
        [ContextMenu("TestResetPlayerPos")]
        public void TestResetPlayerPos()
        {
            IsNeedResetPosition = true;
        }

        private void FrezzePlayer(bool isEnable)
        {
            if (isEnable)
            {
                _playerKcc.Rigidbody.isKinematic = true;
                _playerKcc.Rigidbody.useGravity = false;
            }
            else
            {
                _playerKcc.Rigidbody.isKinematic = false;
                _playerKcc.Rigidbody.useGravity = true;
            }
        }
    }
}
