/*
 * Network-syncs a VFX component through Fusion. The state-authority peer loads the raw JSON into
 * the networked on-state, offset and resource, and keeps that data as defaults for reset. Other
 * peers build the controller's data from the replicated values and apply later on/off and offset
 * changes; the authority skips every controller update.
 */
using System;
using Cysharp.Threading.Tasks;
using Fusion;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class VfxComponentNetworkSync : ChildComponentNetworkBase
    {
        [Networked, OnChangedRender(nameof(OnPositionOffsetChanged))] private Vector3 PositionOffset { get; set; }
        [Networked] private Common.Data.Network.ResourceSceneObject Resource { get; set; }

        private VfxComponentController _vfxComponentController;
        private Data.VFXComponentSyncData _vfxDefaultData;

        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _vfxComponentController = GetComponent<VfxComponentController>();
            ChildComponentController = _vfxComponentController;
        }

        /// <summary>
        /// Editor context-menu entries that flip IsOn. Only non-authority peers see the effect,
        /// because OnIsOnChanged returns on the authority.
        /// </summary>
        [ContextMenu("Action Start VFX")]
        protected void OnActionStart()
        {
            IsOn = true;
        }
        [ContextMenu("Action Stop VFX")]
        protected void OnActionStop()
        {
            IsOn = false;
        }

        protected override void SpawnedOverride()
        {
            GetChangeDetector(ChangeDetector.Source.SimulationState);
        }
        /// <summary>
        /// The authority loads and stores the defaults, then returns before SetVfxData; other peers
        /// build the data from replicated values.
        /// </summary>
        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority && ComponentRawData != null)
            {
                var componentData = JsonConvert.DeserializeObject<VFXComponentSyncData>(ComponentRawData.ToString());
                SetSyncData(componentData);
                _vfxDefaultData = componentData;
            }

            if (HasStateAuthority)
            {
                return;
            }
            
            _vfxComponentController.SetVfxData(new Data.VFXComponentSyncData()
            {
                isOn = IsOn,
                positionOffset = PositionOffset,
                resource = Resource
            });
        }

        private void SetSyncData(VFXComponentSyncData vfxComponentSyncData)
        {
            IsOn = vfxComponentSyncData.isOn;
            PositionOffset = vfxComponentSyncData.positionOffset;
            Resource = vfxComponentSyncData.resource;
        }

        protected override void OnIsOnChanged()
        {
            if (HasStateAuthority)
            {
                return;
            }

            _vfxComponentController.OnOFFVFX(IsOn);
        }

        /// <summary>
        /// Offset changes reach the controller only on peers without state authority.
        /// </summary>
        private void OnPositionOffsetChanged()
        {
            if (HasStateAuthority)
            {
                return;
            }

            _vfxComponentController.OnPositionOffsetChanged(PositionOffset);
        }
        /// <summary>
        /// Restores the networked values from defaults captured in OnComponentsLoaded, which exist
        /// only where that ran with state authority and raw data.
        /// </summary>
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
            SetSyncData(_vfxDefaultData);
        }
    }
}
