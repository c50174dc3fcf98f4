/*
 * Links a scene EnvironmentManager to a networked environment id. On spawn it finds the manager in
 * the scene and registers itself with it, and SyncEnvironment asks the manager to switch to the id
 * held in EnvironmentIdSync.
 */
using Fusion;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.ROOT)]
    public class EnvironmentSyncManager : NetworkBehaviour
    {
        [SerializeField] private EnvironmentManager environmentManager;
        
        [Inject] private RoomLayoutData _roomLayoutData;
        
        [Networked] [OnChangedRender(nameof(OnEnvironmentChanged))] [Capacity(16)]
        private string EnvironmentIdSync { get; set; }

        public override void Spawned()
        {
            // The serialized reference is replaced by a scene lookup, so the manager must exist
            // when this object spawns.
            environmentManager = FindAnyObjectByType<EnvironmentManager>();
            environmentManager.SetSyncManager(this);
        }
        
        private void OnEnvironmentChanged()
        {
        }

        public void SyncEnvironment()
        {
            environmentManager.SwitchToEnvironment(EnvironmentIdSync);
        }
    }
}
