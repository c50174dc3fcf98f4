/*
 * Keeps a light child component in step across the network. The state-authority peer parses the
 * raw JSON, stores it in _syncData and writes the on state and each light property to the
 * networked values. When the parent's visual exists, every peer gives the controller a light
 * description built from the current networked values. Change handlers forward single values to
 * LightComponentController. The context-menu and reset actions rewrite the networked values from
 * _syncData.
 */
using System;
using Fusion;
using UnityEngine;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class LightComponentNetworkSync : ChildComponentNetworkBase
    {
        private LightComponentSyncData _syncData;
        
        private LightComponentController _lightComponentController;
        public override ChildComponentControllerBase ChildComponentController { get; set; }
        
        protected override void AwakeOverride()
        {
            _lightComponentController = GetComponent<LightComponentController>();
            ChildComponentController = _lightComponentController;
        }
        
        protected override void SpawnedOverride() { }
        
        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority && ComponentRawData != null)
            {
                _syncData = JsonConvert.DeserializeObject<LightComponentSyncData>(ComponentRawData.ToString());
                // IsOn is set separately because SetSyncDataDefault leaves it alone, which lets
                // Start and Stop switch the light without touching the other settings.
                IsOn = _syncData.isOn;
                SetSyncDataDefault(_syncData);
            }

            // The data is built from the networked properties, so non-authority peers get the
            // replicated values. On the authority peer these are the values just written.
            WithVisual(visual => _lightComponentController.SetLightData(new LightComponentSyncData
                {
                    isOn = IsOn,
                    lightType = LightType,
                    intensity = Intensity,
                    color = Color,
                    
                    range = Range,
                    falloff = Falloff,
                    spotAngle = SpotAngle,
                },
                visual));
        }

        /// <summary>
        /// This copies every light property except isOn. Callers decide the on state themselves.
        /// </summary>
        private void SetSyncDataDefault(LightComponentSyncData data)
        {
            LightType = data.lightType;
            Intensity = data.intensity;
            Color = data.color;
            
            Range = data.range;
            Falloff = data.falloff;
            SpotAngle = data.spotAngle;
        }
        
        protected override void OnIsOnChanged() => _lightComponentController.OnIsOnChanged(IsOn);
        
        private void OnLightTypeChanged() => _lightComponentController.OnLightTypeChanged(LightType);
        
        private void OnIntensityChanged() => _lightComponentController.OnIntensityChanged(Intensity);

        private void OnColorChanged() => _lightComponentController.OnColorChanged(Color);
        
        private void OnRangeChanged() => _lightComponentController.OnRangeChanged(Range);
        
        private void OnFalloffChanged() => _lightComponentController.OnFalloffChanged(Falloff);
        
        private void OnSpotAngleChanged() => _lightComponentController.OnSpotAngleChanged(SpotAngle);
        
        [ContextMenu("Start")]
        private void OnStart()
        {
            IsOn = true;
            // Start switches the light on and also restores the parsed settings, which undoes any
            // changes made to type, colour or range since load.
            SetSyncDataDefault(_syncData);
        }
        
        [ContextMenu("Stop")]
        private void OnStop() => IsOn = false;
        
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
            // Reset restores the JSON on state as well as the settings. Start always forces the
            // light on instead.
            IsOn = _syncData.isOn;
            SetSyncDataDefault(_syncData);
        }
    }
}
