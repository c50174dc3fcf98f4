/*
 * Network side of a grabbable child object. When components load, the state-authority instance
 * parses the JSON raw data into GrabbableComponentSyncData, copies its on-flag into IsOn and sets
 * the parent's Rigidbody mass. Every instance then passes the data and its visual to
 * GrabbableComponentController. AwakeOverride must bind that controller before loading, and
 * SetFrozen switches the parent body between kinematic and dynamic.
 */
using Fusion;
using Newtonsoft.Json;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.Network.Player.HandInteraction;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class GrabbableComponentSyncNetwork : ChildComponentNetworkBase
    {
        private GrabbableComponentSyncData _grabbableData;
        private GrabbableComponentController _grabbableComponentController;
        
        [Header("Init in runtime")]
        private Grabble _grabble;

        private Target _currentTargetData;

        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _grabbableComponentController = GetComponent<GrabbableComponentController>();
            // Exposes the same controller through the base class property, so shared base logic
            // drives this component.
            ChildComponentController = _grabbableComponentController;
        }

        protected override void OnIsOnChanged() => SetActivateGrabbable(IsOn);

        private void SetActivateGrabbable(NetworkBool isOn)
        {
            var parentController = ParentSyncObjectController;
        }

        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
        }

        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority && ComponentRawData != null)
            {
               // The raw data's ToString output is treated as JSON text.
               _grabbableData = JsonConvert.DeserializeObject<GrabbableComponentSyncData>(ComponentRawData.ToString());
                IsOn = _grabbableData.isOn;
                
                ParentSyncObjectController
                    .TryGetComponent<Rigidbody>(out var rigidbody);
                // A weight of zero or less falls back to 0.05. For example, weight 0 gives mass
                // 0.05 and weight 1.5 gives mass 1.5.
                rigidbody.mass = _grabbableData.weight > 0 ? _grabbableData.weight : 0.05f;
            }

            // Runs on every instance, outside the authority check. Only the state-authority
            // instance has filled _grabbableData at this point.
            WithVisual(visual => _grabbableComponentController.SetupGrabbable(_grabbableData, visual));
        }

        #region Grab Events

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Unsubscribes only when a Grabble was assigned, so despawning without one does
            // nothing.
            if (_grabble != null)
            {
                _grabble.OnStartGrab -= HandleOnStartEvent;
                _grabble.OnEndGrab -= HandleOnStopEvent;
            }
        }

        private void HandleOnStartEvent()
        {
        }

        private void HandleOnStopEvent()
        {
        }

        #endregion

        private void SetFrozen(bool value)
        {
            ParentSyncObjectController
                .TryGetComponent<Rigidbody>(out var rigidbody);
            // Frozen makes the parent body kinematic so physics stops moving it. Unfreezing
            // returns it to a dynamic body with discrete collision detection.
            if (value)
            {
                rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
                rigidbody.isKinematic = true;
            }
            else
            {
                rigidbody.isKinematic = false;
                rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
        }
    }
}
