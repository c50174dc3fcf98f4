/*
 * Once all components are set up, reports whether this player should spawn as a bot. The
 * input-authority peer sends its serialized flag by RPC to the state authority, which stores it in
 * a networked property, raises OnLoadingCompleted and then despawns this object.
 */
using System;
using Fusion;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex.Core.Player.Spawner
{
    public class PlayerDefiner : NetworkBehaviour
    {
        [SerializeField] private bool _isSpawnBot;
        [Networked] public NetworkBool IsSyncSpawnBot { get; set; }
        public Action<bool> OnLoadingCompleted;


        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        public void RPC_SetSpawnBot(NetworkBool isSpawnBot)
        {
            LogHelper.Log($"[PlayerDefiner] Received RPC SetSpawnBot: {isSpawnBot}");
            IsSyncSpawnBot = isSpawnBot;
            // Listeners must subscribe before the RPC arrives, because the object is despawned
            // right after this call.
            OnLoadingCompleted?.Invoke(isSpawnBot);
            if (HasStateAuthority)
                Runner.Despawn(Object);
        }

        private void OnEnable()
        {
            // The subscription follows the enabled state, so a disabled definer ignores the
            // setup-done event.
            ProcessingManagerForComponent.OnAllComponentSetupDone += OnLoadedAll;
        }

        private void OnDisable()
        {
            ProcessingManagerForComponent.OnAllComponentSetupDone -= OnLoadedAll;
        }

        private void OnLoadedAll()
        {
            if (HasInputAuthority)
            {
                LogHelper.Log($"[PlayerDefiner] Sending RPC SetSpawnBot: {_isSpawnBot}");
                RPC_SetSpawnBot(_isSpawnBot);
            }
        }
    }
}
