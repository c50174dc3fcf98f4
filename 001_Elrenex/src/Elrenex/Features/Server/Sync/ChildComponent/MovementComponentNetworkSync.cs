/*
 * Moves a networked object along a path described by one networked struct. On spawn, only the
 * state authority parses that struct from the raw JSON, keeps a copy as the default, sets up the
 * controller and starts it. Start, stop and reset triggers, and IsOn changes, edit a copy of the
 * struct, assign it back and pass it to the controller's StartMove. The isOn flag inside the
 * struct tells the controller whether to run or halt. When the object despawns, the controller is
 * told.
 */
using Newtonsoft.Json;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using System;
using Elrenex.Features.Client.Managers;
using Elrenex.Common.Data.Network;
using Elrenex.Shared.VContainer;
using Fusion;
using Unity.Mathematics;
using UnityEngine.Serialization;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class MovementComponentNetworkSync : ChildComponentNetworkBase
    {
        [Networked]
        public MovementComponentSyncData SyncMovementData { get; set; }

        /// <summary>
        /// This is a copy of the struct parsed at spawn. Assigning it back to SyncMovementData
        /// restores the original path and on/off state.
        /// </summary>
        MovementComponentSyncData _movementDataDefault;
        MovementComponentController _movementComponentController;

        /// <summary>
        /// SyncMovementData is a struct. It must be copied, edited and assigned back, because
        /// changing the property's value in place would be lost. Only the state authority, which
        /// set the path up, moves the object.
        /// </summary>
        protected override void OnIsOnChanged()
        {
            if (!HasStateAuthority) return;
            var data = SyncMovementData;
            data.isOn = IsOn;
            SyncMovementData = data;


            // The same StartMove call handles both directions, because the struct carries the new
            // isOn value.
            StartMove();
        }

        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _movementComponentController = GetComponent<MovementComponentController>();
            ChildComponentController = _movementComponentController;
        }

        protected override void SpawnedOverride()
        {
            if (HasStateAuthority)
            {
                // This parse happens in SpawnedOverride, not OnComponentsLoaded, and only on the
                // authority. On other peers the struct comes only from replication.
                SyncMovementData = JsonConvert.DeserializeObject<MovementComponentSyncData>(ComponentRawData.ToString());
                _movementDataDefault = SyncMovementData;

                // Setup must run before StartMove so the controller has the movement data. It also
                // copies the struct's isOn into IsOn.
                Setup();
                StartMove(SyncMovementData);
            }
        }

        [ContextMenu("StartMove")]
        public void StartMove() => StartMove(SyncMovementData);

        /// <summary>
        /// Nothing to do here, because spawn already set the movement up.
        /// </summary>
        public override void OnComponentsLoaded()
        {

        }

        private void StartMove(MovementComponentSyncData movementData) => _movementComponentController.StartMove(movementData);

        private void Setup()
        {
            _movementComponentController.SetMovementData(SyncMovementData);
            IsOn = SyncMovementData.isOn;
        }

        #region Destroy

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _movementComponentController.OnDespawned();
        }

        #endregion

        #region Events
        public override void HandleTriggerComponentStartAction()
        {
            LogHelper.Log("Action Move HandleTriggerComponentStartAction");
            var data = SyncMovementData;

            // If the object is already on, the trigger does nothing, so a repeated start does not
            // restart the movement.
            if (data.isOn)
            {
                return;
            }

            data.isOn = true;

            SyncMovementData = data;

            StartMove(data);
        }

        public override void HandleTriggerComponentStopAction()
        {
            LogHelper.Log("Action Move HandleTriggerComponentStopAction");
            var data = SyncMovementData;

            // If the object is already off, a repeated stop does nothing.
            if (!data.isOn)
            {
                return;
            }

            data.isOn = false;

            SyncMovementData = data;

            StartMove(data);
        }

        /// <summary>
        /// Does nothing when the default and current isOn already match. When it acts, it writes the
        /// default back to SyncMovementData and drives the controller.
        /// </summary>
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
            if (_movementDataDefault.isOn == SyncMovementData.isOn)
            {
                return;
            }

            // The whole struct is restored, including the path fields, not only isOn.
            SyncMovementData = _movementDataDefault;

            StartMove(_movementDataDefault);
        }
        #endregion
    }
}
