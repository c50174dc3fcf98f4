/*
 * Keeps a camera colour-filter child component in step across the network. The state-authority
 * peer parses defaults from the raw JSON and writes them into the networked filter values. The
 * other peers take the replicated values at load time as their defaults. Once the parent's visual
 * exists, the controller is set up with those defaults. Each change handler forwards a single
 * networked value to CameraFilterComponentController.
 */
using Fusion;
using UnityEngine;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class CameraFilterComponentNetworkSync : ChildComponentNetworkBase
    {
        private CameraFilterComponentSyncData _defaultData;
        
        private CameraFilterComponentController _cameraFilterComponentController;
        public override ChildComponentControllerBase ChildComponentController { get; set; }
        
        protected override void AwakeOverride()
        {
            _cameraFilterComponentController = GetComponent<CameraFilterComponentController>();
            ChildComponentController = _cameraFilterComponentController;
        }

        /// <summary>
        /// This gets a Fusion change detector over simulation state, with the initial state copied
        /// in.
        /// </summary>
        protected override void SpawnedOverride() => GetChangeDetector(ChangeDetector.Source.SimulationState, true);

        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority)
            {
                // There is no null check on ComponentRawData here, unlike in the animation and
                // light components.
                _defaultData = JsonConvert.DeserializeObject<CameraFilterComponentSyncData>(ComponentRawData.ToString());
                ResetDefault();
            }
            else
            {
                // Non-authority peers build their defaults from whatever values have replicated by
                // load time, so a later ResetDefault on them restores those values and not the
                // JSON.
                _defaultData = new CameraFilterComponentSyncData
                {
                    isOn = IsOn,
                    threshold = Threshold,
                    intensity = Intensity,
                    postExposure = PostExposure,
                    contrast = Contrast,
                    filterColor = FilterColor,
                    hueShift = HueShift,
                    saturation = Saturation,
                };
            }

            // The filter is set up from _defaultData, not from the live networked values. The two
            // match on the authority peer just after ResetDefault.
            WithVisual(visual => _cameraFilterComponentController.SetupCameraFilter(_defaultData, visual));
        }
        
        protected virtual void OnHandleTriggerComponentResetToDefaultAction() => ResetDefault();

        /// <summary>
        /// Each networked filter field is written, so with state authority every value replicates
        /// back to the parsed defaults.
        /// </summary>
        public void ResetDefault()
        {
            IsOn = _defaultData.isOn;
            Threshold = _defaultData.threshold;
            Intensity = _defaultData.intensity;
            PostExposure = _defaultData.postExposure;
            Contrast = _defaultData.contrast;
            FilterColor = _defaultData.filterColor;
            HueShift = _defaultData.hueShift;
            Saturation = _defaultData.saturation;
        }

        protected override void OnIsOnChanged() => _cameraFilterComponentController.OnIsOnChanged(IsOn);

        private void OnThresholdChanged() => 
            _cameraFilterComponentController.OnThresholdChanged(Threshold);
    
        private void OnIntensityChanged() => 
            _cameraFilterComponentController.OnIntensityChanged(Intensity);
        
        private void OnPostExposureChanged() => 
            _cameraFilterComponentController.OnPostExposureChanged(PostExposure);
        
        private void OnContrastChanged() => 
            _cameraFilterComponentController.OnContrastChanged(Contrast);
        
        private void OnFilterColorChanged() => 
            _cameraFilterComponentController.OnFilterColorChanged(FilterColor);
        
        private void OnHueShiftChanged() => 
            _cameraFilterComponentController.OnHueShiftChanged(HueShift);
        
        private void OnSaturationChanged() => 
            _cameraFilterComponentController.OnSaturationChanged(Saturation);
    }
}
