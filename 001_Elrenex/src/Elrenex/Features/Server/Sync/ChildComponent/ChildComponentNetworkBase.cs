/*
 * Fusion networked counterpart of a child component: it holds the replicated on/off flag and id.
 * On spawn, it registers the local controller's event controller with the parent object's event
 * controller under that id. When the replicated flag changes, each peer pushes it into the local
 * controller's Status and then runs the subclass hook. WithVisual lets subclasses defer setup
 * until the parent's addressable visual has loaded.
 */
using Fusion;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Server.Sync.Data;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    using Newtonsoft.Json.Linq;
    using UnityEngine;
    using Fusion;
    using Elrenex.Core.Log;

    public abstract class ChildComponentNetworkBase : NetworkBehaviour
    {
        [Networked, OnChangedRender(nameof(OnStatusChanged))]
        public NetworkBool IsOn { get; set; } = false;
        
        /// <summary>
        /// Replicated id, used in Spawned as the key for registering with the parent event
        /// controller.
        /// </summary>
        [Networked]
        public NetworkString<_32> Id { get; set; } = "";

        public abstract ChildComponentControllerBase ChildComponentController { get; set; }

        /// <summary>
        /// Filled in Spawned from the parent sync controller; if it is null there, only an error is
        /// logged.
        /// </summary>
        public ParentObjectEventController ParentObjectEventController;

        public NetworkBool Status
        {
            get => IsOn;
            set => IsOn = value;
        }

        public JObject ComponentRawData { get; set; }

        protected ParentSyncObjectController ParentSyncObjectController { get; set; }

        private void Awake() {
            AwakeOverride();
        }

        protected abstract void OnIsOnChanged();
        protected virtual void OnStatusChanged() {
            // The local controller and the OnIsOnChanged hook are both updated on every peer.
            if (ChildComponentController) ChildComponentController.Status = IsOn;
            OnIsOnChanged();
         }
        
        public abstract void OnComponentsLoaded();

        protected virtual void AwakeOverride() { }
        

        public override void Spawned()
        {
            // Requires a ParentSyncObjectController on this object or an ancestor, since its
            // ParentObjectEventController is read with no null check on the controller itself.
            ParentSyncObjectController = GetComponentInParent<ParentSyncObjectController>();
            ParentObjectEventController = ParentSyncObjectController.ParentObjectEventController;
            if (!object.Equals(ParentObjectEventController, null))
            {
                // Registration is skipped when there is no controller or event controller, but
                // SpawnedOverride still runs below in every case.
                if (ChildComponentController && ChildComponentController.EventController)
                {
                    LogHelper.LogWarning($"Id {Id} RegisterComponent {ChildComponentController.EventController.GetType().Name} ",ChildComponentController.EventController.gameObject);
                    // The key is the replicated Id converted to a string.
                    ParentObjectEventController.RegisterComponent(Id.ToString(), ChildComponentController.EventController);    
                }
                
            }
            else
            {
                LogHelper.LogError($"ParentObjectEventController is null", base.gameObject);
            }
            SpawnedOverride();
        }
        protected virtual void SpawnedOverride() { }

        /// <summary>
        /// Runs a setup on the object's visual: now if it is there, else once it is downloaded (the components are in
        /// before the download ends).
        /// </summary>
        protected void WithVisual(System.Action<Transform> setup)
        {
            var visual = ParentSyncObjectController.GetVisualComponent();
            if (visual != null) setup(visual);
            else ParentSyncObjectController.OnAddressableLoaded += loaded => setup(loaded.transform);
        }

        [ContextMenu("Trigger Start Event")]
        public virtual void HandleTriggerComponentStartAction()
        {
            // Writes only on a real change; the new value then reaches the controller through
            // OnStatusChanged.
            if (IsOn) return;
            IsOn = true;
        }
        
        [ContextMenu("Trigger Stop Event")]
        public virtual void HandleTriggerComponentStopAction()
        {
            // Same guard in the other direction: a component that is already off is left
            // untouched.
            if (!IsOn) return;
            IsOn = false;
        }
    }
}
