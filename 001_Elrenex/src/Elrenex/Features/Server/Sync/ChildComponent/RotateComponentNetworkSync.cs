/*
 * Syncs an object's rotation settings: an option set for each of the three axes, a random flag, a
 * loop flag, a speed and the on/off state. When components load, the authority parses the defaults
 * from the raw JSON and writes each one into its networked property. A proxy builds the same
 * defaults from the replicated values. Both then pass the defaults and the parent transform to the
 * controller. After that, render-time change callbacks send each new value to the controller.
 * Loop, random and on/off changes also ask the controller to re-check its status.
 */
using Newtonsoft.Json;
using Elrenex.Common.Data.Network;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.VContainer;
using System;
using UnityEngine.Serialization;
using UnityEngine;
using Fusion;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Injectable(Scope.IN_GAME)]
    public class RotateComponentNetworkSync : ChildComponentNetworkBase
    {
        [Networked]
        public AngleOptions XOptions { get; set; }
        [Networked]
        public AngleOptions YOptions { get; set; }
        [Networked]
        public AngleOptions ZOptions { get; set; }
        /// <summary>
        /// Only IsRandom, IsLoop and Speed have change callbacks. New axis options reach the
        /// controller only through the setup call in OnComponentsLoaded.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnChangeRandom))]
        public NetworkBool IsRandom { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeLoop))]
        public NetworkBool IsLoop { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeSpeed))]
        public float Speed { get; set; }

        /// <summary>
        /// These are the rotation defaults passed to the controller at setup. They come from the
        /// JSON on the authority and from the replicated properties on a proxy.
        /// </summary>
        private RotateComponentSyncData _rotateSyncDataDefault;
        private RotateComponentController _rotateComponentController;

        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _rotateComponentController = GetComponent<RotateComponentController>();
            ChildComponentController = _rotateComponentController;
        }

        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority)
            {
                // If the authority has no raw data, the defaults keep their default struct values
                // and SetupComponent still runs.
                if (ComponentRawData is not null)
                {
                    try
                    {
                        _rotateSyncDataDefault = JsonConvert.DeserializeObject<RotateComponentSyncData>(ComponentRawData.ToString());
                        // ResetDefault publishes the parsed values, so proxies that read these
                        // networked properties get the same configuration.
                        ResetDefault();
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogError("_rotateSyncDataDefault: " + e.Message);
                        // The error is logged and then rethrown, so SetupComponent is skipped when
                        // the JSON cannot be parsed.
                        throw;
                    }
                }
            }
            else
            {
                _rotateSyncDataDefault = new RotateComponentSyncData
                {
                    isOn = IsOn,
                    speed = Speed,
                    isLoop = IsLoop,
                    isRandom = IsRandom,
                    xOptions = XOptions,
                    yOptions = YOptions,
                    zOptions = ZOptions
                };
            }

            // This runs on both authority and proxy, after the defaults are ready.
            SetupComponent();
        }

        private void OnChangeSpeed() => _rotateComponentController.SetSpeed(Speed);

        /// <summary>
        /// Loop and random both change how the rotation behaves. After setting the flag,
        /// OnChangeStatus lets the controller re-check its state. A speed change only calls
        /// SetSpeed.
        /// </summary>
        private void OnChangeLoop()
        {
            _rotateComponentController.SetIsLoop(IsLoop);
            _rotateComponentController.OnChangeStatus();
        }

        private void OnChangeRandom()
        {
            _rotateComponentController.SetIsRandom(IsRandom);
            _rotateComponentController.OnChangeStatus();
        }

        protected override void OnIsOnChanged()
        {
            _rotateComponentController.SetIsOn(IsOn);
            _rotateComponentController.OnChangeStatus();
        }

        private void SetupComponent()
        {
            // The rotation is applied to the parent object's transform, not to this component's
            // own transform.
            _rotateComponentController.SetupRotateComponent(ParentSyncObjectController.transform, _rotateSyncDataDefault);
        }

        /// <summary>
        /// IsOn is written first and Speed last.
        /// </summary>
        private void ResetDefault()
        {
            IsOn = _rotateSyncDataDefault.isOn;
            XOptions = _rotateSyncDataDefault.xOptions;
            YOptions = _rotateSyncDataDefault.yOptions;
            ZOptions = _rotateSyncDataDefault.zOptions;
            IsRandom = _rotateSyncDataDefault.isRandom;
            IsLoop = _rotateSyncDataDefault.isLoop;
            Speed = _rotateSyncDataDefault.speed;
        }

        [ContextMenu("Reset Rotate")]
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
        }
    }
}
