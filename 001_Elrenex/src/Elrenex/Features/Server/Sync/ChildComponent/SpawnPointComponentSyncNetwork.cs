using Fusion;
using UnityEngine;
namespace Elrenex.Features.Server.Sync.ChildComponent
{
    /// <summary>
    /// Spawn point only marks a location, so it needs no reaction when IsOn changes.
    /// </summary>
    public class SpawnPointComponentSyncNetwork : ChildComponentNetworkBase
    {
        
        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void OnIsOnChanged()
        {
        }

        // Đây là phương thức kích hoạt sự kiện cần xử lý logic reset
        protected virtual void OnHandleTriggerComponentResetToDefaultAction() { }

        public override void OnComponentsLoaded(){}
    }
}
