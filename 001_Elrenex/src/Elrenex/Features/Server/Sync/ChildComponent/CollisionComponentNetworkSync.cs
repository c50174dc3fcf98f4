/*
 * Keeps a collision child component in step across the network. OnComponentsLoaded fixes the
 * defaults for the on, trigger and gravity flags. The state-authority peer parses them from the
 * raw JSON and writes them to the networked flags, and the other peers snapshot the replicated
 * flags. On spawn, SetupCollision is hooked to the parent's OnAddressableLoaded. It collects the
 * parent's mesh and skinned-mesh information and has the controller build collision from the
 * stored defaults. Flag changes are then forwarded one by one to CollisionComponentController.
 */
using Fusion;
using UnityEngine;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Core.Log;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class CollisionComponentNetworkSync : ChildComponentNetworkBase
    {
        private CollisionComponentSyncData _defaultData;
        
        private CollisionComponentController _collisionComponentController;
        public override ChildComponentControllerBase ChildComponentController { get; set; }
        
        protected override void AwakeOverride()
        {
            _collisionComponentController = GetComponent<CollisionComponentController>();
            ChildComponentController = _collisionComponentController;
        }

        protected override void SpawnedOverride()
        {
            GetChangeDetector(ChangeDetector.Source.SimulationState, true);
            // The subscription is made at spawn, while the defaults come in OnComponentsLoaded.
            // SetupCollision needs _defaultData filled before the visual finishes loading.
            ParentSyncObjectController.OnAddressableLoaded += SetupCollision;
        }
        
        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority)
            {
                _defaultData = JsonConvert.DeserializeObject<CollisionComponentSyncData>(ComponentRawData.ToString());
                ResetDefault();
                // The early return keeps the authority peer's parsed defaults from being replaced
                // by the snapshot below.
                return;
            }
            
            _defaultData = new CollisionComponentSyncData
            {
                isOn = IsOn,
                isTrigger = IsTrigger,
                isGravity = IsGravity,
            };
        }
        
        /// <summary>
        /// The GameObject argument is unused. All mesh and renderer details are read from the
        /// parent controller.
        /// </summary>
        private void SetupCollision(GameObject go)
        {
            bool isContainMesh = ParentSyncObjectController.IsContainMesh;
            bool isContainSkinnedMesh = ParentSyncObjectController.IsContainSkinnedMesh;
            bool isContainGOSkinnedMesh = ParentSyncObjectController.IsContainGOSkinnedMesh;
            var goSkinnedMeshRenderer = ParentSyncObjectController.GOSkinnedMeshRenderer;
            Transform visual = ParentSyncObjectController.GetVisualComponent();
            Mesh mesh = ParentSyncObjectController.Mesh;
            
            // Collision is attached relative to the parent event controller's transform, with the
            // visual and mesh information passed so the controller can pick a collider source.
            _collisionComponentController.SetupCollision(_defaultData, ParentObjectEventController.transform, mesh, isContainMesh, isContainSkinnedMesh, isContainGOSkinnedMesh, goSkinnedMeshRenderer, visual);
            
            LogHelper.Log("OnComponentsLoaded SetupDynamicCulling");
        }
        
        private void ResetDefault()
        {
            IsOn = _defaultData.isOn;
            IsTrigger = _defaultData.isTrigger;
            IsGravity = _defaultData.isGravity;
        }

        protected override void OnIsOnChanged() => _collisionComponentController.OnIsOnChanged(IsOn);

        private void OnIsTriggerChanged() => _collisionComponentController.OnIsTriggerChanged(IsTrigger);

        private void OnIsGravityChanged() => _collisionComponentController.OnIsGravityChanged(IsGravity);
    }
}
