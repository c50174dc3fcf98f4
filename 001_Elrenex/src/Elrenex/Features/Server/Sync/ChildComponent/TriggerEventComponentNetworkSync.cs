/*
 * Network-syncs a trigger-event component through Fusion. The state-authority peer reads the
 * component's raw JSON into networked properties, and change callbacks pass collider type, centre,
 * box size and sphere size to the sibling TriggerEventComponentController as they replicate. Every
 * peer then calls Setup on the controller with the networked SyncData.
 */
using UnityEngine;
using Fusion;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Core.Log;
using Elrenex.Shared.Utils;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class TriggerEventComponentNetworkSync : ChildComponentNetworkBase
    {
        [Networked] private TriggerEventComponentSyncData SyncData { get; set; }
        /// <summary>
        /// Fixed array of 30 slots of up to 32 characters each, so syncData.tags must hold no more
        /// than 30 entries.
        /// </summary>
        [Networked] [Capacity(30)] private NetworkArray<NetworkString<_32>> Tags { get; }
        /// <summary>
        /// OnChangedRender calls the named method when the replicated value changes, which forwards
        /// it to the controller.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnChangeTypeCollider))] private NetworkString<_32> TypeCollider { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeCenterPosition))] private Vector3 CenterPosition { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeBoxBoundSize))] private Vector3 BoxBoundSize { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeSphereBoundSize))] private float SphereBoundSize { get; set; }

        private TriggerEventComponentController _triggerEventComponentController;

        public override ChildComponentControllerBase ChildComponentController { get; set; }
        protected override void AwakeOverride()
        {
            // The controller must be on the same object; it also becomes ChildComponentController
            // for the base class.
            _triggerEventComponentController = GetComponent<TriggerEventComponentController>();
            ChildComponentController = _triggerEventComponentController;
        }

        protected override void OnStatusChanged()
        {
        }

        protected override void OnIsOnChanged()
        {
            _triggerEventComponentController.OnIsOnChanged(IsOn);
        }
        
        /// <summary>
        /// Only the authority with raw data writes state; other peers pass whatever SyncData has
        /// replicated to Setup.
        /// </summary>
        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority && ComponentRawData != null)
            {
                SyncData = JsonConvert.DeserializeObject<TriggerEventComponentSyncData>(ComponentRawData.ToString());
                SetSyncDataDefault(SyncData);
            }

            _triggerEventComponentController.Setup(SyncData);
        }

        private void SetSyncDataDefault(TriggerEventComponentSyncData syncData)
        {
            IsOn = SyncData.isOn;
            TypeCollider = syncData.triggerEventType;
            LogHelper.Log($"-------------TypeCollider type: [{TypeCollider}]");
            CenterPosition = syncData.centerPosition;
            BoxBoundSize = syncData.boxBoundSize;
            SphereBoundSize = syncData.sphereBoundSize;

            // Tags are copied by index, so slots past the source length keep their previous
            // values.
            for (int i = 0; i < syncData.tags.Length; i++)
            {
                Tags.Set(i, syncData.tags[i]);
            }
        }

        private void OnChangeTypeCollider()
        {
            _triggerEventComponentController.OnChangeTypeCollider(TypeCollider);
        }

        private void OnChangeCenterPosition()
        {
            _triggerEventComponentController.SetCenterPositionCollier(CenterPosition);
        }
        private void OnChangeBoxBoundSize()
        {
            _triggerEventComponentController.OnChangeBoxBoundSize(BoxBoundSize);
        }

        private void OnChangeSphereBoundSize()
        {
            _triggerEventComponentController.OnChangeSphereBoundSize(SphereBoundSize);
        }
    }
}
