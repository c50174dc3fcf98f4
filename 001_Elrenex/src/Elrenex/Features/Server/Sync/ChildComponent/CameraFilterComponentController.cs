/*
 * Applies a local URP post-processing filter (bloom plus color adjustments) around a visual.
 * SetupCameraFilter first stores the sync values, then adds a Volume and a trigger BoxCollider to
 * the visual and makes sure the profile has both overrides. SetValueVolume then writes every
 * stored value. The On...Changed handlers update one parameter each and assume setup has run.
 * Reset writes the stored values again.
 */
using Elrenex.Core.Download;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class CameraFilterComponentController : ChildComponentControllerBase
    {
        /// <summary>
        /// Values from the last sync data. SetValueVolume writes them into the profile, and reset
        /// reuses them.
        /// </summary>
        private float _threshold;
        private float _intensity;
        private float _postExposure;
        private float _contrast;
        private Color _filterColor;
        private float _hueShift;
        private float _saturation;

        private Volume _volume;
        private Bloom _bloom;
        private ColorAdjustments _colorAdjustments;
        private BoxCollider _boxCollider;
        private Transform _visual;

        /// <summary>
        /// Data is stored before the visual is built. On the first call SetDefaultData returns
        /// early because no Volume exists yet, and SetupVisualDefault then applies the values.
        /// </summary>
        public void SetupCameraFilter(CameraFilterComponentSyncData cameraFilterComponentSyncData, Transform visual)
        {
            _visual = visual;

            SetDefaultData(cameraFilterComponentSyncData);
            SetupVisualDefault();
        }

        private void SetDefaultData(CameraFilterComponentSyncData cameraFilterComponentSyncData)
        {
            IsOn = cameraFilterComponentSyncData.isOn;
            _threshold = cameraFilterComponentSyncData.threshold;
            _intensity = cameraFilterComponentSyncData.intensity;
            _postExposure = cameraFilterComponentSyncData.postExposure;
            _contrast = cameraFilterComponentSyncData.contrast;
            _filterColor = cameraFilterComponentSyncData.filterColor;
            _hueShift = cameraFilterComponentSyncData.hueShift;
            _saturation = cameraFilterComponentSyncData.saturation;

            if (Equals(_volume, null))
            {
                return;
            }

            SetValueVolume();
        }

        private void SetupVisualDefault()
        {
            if (_volume == null)
            {
                _volume = _visual.gameObject.AddComponent<Volume>();
            }

            if (_boxCollider == null)
            {
                _boxCollider = _visual.gameObject.AddComponent<BoxCollider>();
            }

            // A non-global URP volume applies only where its colliders are, so the trigger box on
            // the visual marks the area where cameras get the filter.
            _boxCollider.isTrigger = true;

            if (_volume != null)
            {
                _volume.isGlobal = false;

                // Adding an override the profile already holds throws in URP, so each one is
                // added only when the profile does not hold it yet.
                if (!_volume.profile.Has<Bloom>()) _volume.profile.Add<Bloom>(false);
                // The overrides are added with their parameters not overridden. SetValueVolume
                // then turns override on for each parameter it sets.
                if (!_volume.profile.Has<ColorAdjustments>()) _volume.profile.Add<ColorAdjustments>(false);

                // The overrides are cached so the change handlers can write to them directly
                // without looking them up in the profile again.
                _volume.profile.TryGet(out _bloom);
                _volume.profile.TryGet(out _colorAdjustments);

                SetValueVolume();
            }
        }

        private void SetValueVolume()
        {
            // Enabling or disabling the volume turns the whole filter on or off without touching
            // the stored parameter values.
            _volume.enabled = IsOn;
            // Each parameter's override flag must be true, or the volume ignores the value and
            // that setting is not overridden.
            _bloom.threshold.overrideState = true;
            _bloom.threshold.value = _threshold;
            _bloom.intensity.overrideState = true;
            _bloom.intensity.value = _intensity;
            
            _colorAdjustments.postExposure.overrideState = true;
            _colorAdjustments.postExposure.value = _postExposure;
            _colorAdjustments.contrast.overrideState = true;
            _colorAdjustments.contrast.value = _contrast;
            _colorAdjustments.colorFilter.overrideState = true;
            _colorAdjustments.colorFilter.value = _filterColor;
            _colorAdjustments.hueShift.overrideState = true;
            _colorAdjustments.hueShift.value = _hueShift;
            _colorAdjustments.saturation.overrideState = true;
            _colorAdjustments.saturation.value = _saturation;
        }

        /// <summary>
        /// This handler and the ones after it do not check for null, so they need SetupCameraFilter
        /// to have run first.
        /// </summary>
        public void OnIsOnChanged(bool status)
        {
            _volume.enabled = status;
        }

        public void OnThresholdChanged(float threshold)
        {
            _bloom.threshold.overrideState = true;
            _bloom.threshold.value = threshold;
        }

        public void OnIntensityChanged(float intensity)
        {
            _bloom.intensity.overrideState = true;
            _bloom.intensity.value = intensity;
        }

        public void OnPostExposureChanged(float postExposure)
        {
            _colorAdjustments.postExposure.overrideState = true;
            _colorAdjustments.postExposure.value = postExposure;
        }

        public void OnContrastChanged(float contrast)
        {
            _colorAdjustments.contrast.overrideState = true;
            _colorAdjustments.contrast.value = contrast;
        }

        public void OnFilterColorChanged(Color filterColor)
        {
            _colorAdjustments.colorFilter.overrideState = true;
            _colorAdjustments.colorFilter.value = filterColor;
        }

        public void OnHueShiftChanged(float hueShift)
        {
            _colorAdjustments.hueShift.overrideState = true;
            _colorAdjustments.hueShift.value = hueShift;
        }

        public void OnSaturationChanged(float saturation)
        {
            _colorAdjustments.saturation.overrideState = true;
            _colorAdjustments.saturation.value = saturation;
        }

        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", gameObject);
            
            // Start and stop both apply IsOn as it stands, so the result depends on IsOn when
            // called.
            OnIsOnChanged(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", gameObject);

            OnIsOnChanged(IsOn);
        }

        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", gameObject);
            
            // Reset writes the stored values again. The Has checks keep the existing overrides
            // rather than adding new ones.
            SetupVisualDefault();
        }
    }
}
