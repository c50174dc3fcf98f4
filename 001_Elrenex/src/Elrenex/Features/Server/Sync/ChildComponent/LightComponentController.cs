/*
 * Drives a Unity Light from synced light data. SetLightData stores the incoming values as defaults
 * and then creates or reuses a Light on the visual. The On...Changed handlers apply later
 * single-value updates directly to that Light, and each handler returns early while no Light
 * exists yet. Reset reapplies the stored defaults, and start and stop both reapply the current
 * IsOn value.
 */
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class LightComponentController : ChildComponentControllerBase
    {
        private            bool      _isOnDefault;
        private            LightType _lightTypeDefault;
        private            float     _intensityDefault;
        private            Color     _colorDefault;
        private            float     _rangeDefault;
        private            float     _falloffDefault;
        private            float     _spotAngleDefault;
        private            Light     _light;
        private            Transform _visual;

        public void SetLightData(LightComponentSyncData lightComponentSyncData, Transform visual)
        {
            _visual             = visual;
            IsOn                = lightComponentSyncData.isOn;
            _isOnDefault        = lightComponentSyncData.isOn;
            // The light type arrives as text and is parsed by member name into Unity's LightType,
            // so "Spot" becomes LightType.Spot. A text that names no LightType member makes
            // Enum.Parse throw.
            _lightTypeDefault   = (LightType)System.Enum.Parse(typeof(LightType), lightComponentSyncData.lightType.ToString());
            _intensityDefault   = lightComponentSyncData.intensity;
            _colorDefault       = lightComponentSyncData.color;
            _rangeDefault       = lightComponentSyncData.range;
            _falloffDefault     = lightComponentSyncData.falloff;
            _spotAngleDefault   = lightComponentSyncData.spotAngle;
            SetupComponentDataDefault();
        }

        /// <summary>
        /// A Light already on the visual is reused, otherwise one is added, so repeated resets
        /// never stack several Lights on the object.
        /// </summary>
        private void SetupComponentDataDefault()
        {
            if (!_visual.gameObject.TryGetComponent(out _light))
            {
                _light = _visual.gameObject.AddComponent<Light>();
            }

            if (_light != null)
            {
                _light.enabled   = _isOnDefault;
                _light.type      = _lightTypeDefault;
                _light.intensity = _intensityDefault;
                _light.color     = _colorDefault;
                _light.range     = _rangeDefault;
                _light.spotAngle = _spotAngleDefault;
            }
        }

        public void OnIsOnChanged(bool isOn)
        {
            if (_light == null) return;
            _light.enabled = isOn;
        }

        public void OnLightTypeChanged(NetworkString<_16> lightType)
        {
            if (_light == null) return;
            // This uses the same name parsing as SetLightData, so an unknown type name throws here
            // too.
            _light.type = (LightType)System.Enum.Parse(typeof(LightType), lightType.ToString());
        }

        public void OnIntensityChanged(float intensity)
        {
            if (_light == null) return;
            _light.intensity = intensity;
        }

        public void OnColorChanged(Color color)
        {
            if (_light == null) return;
            _light.color = color;
        }

        public void OnRangeChanged(float range)
        {
            if (_light == null) return;
            _light.range = range;
        }

        public void OnFalloffChanged(float falloff)
        {
            if (_light == null) return;
        }

        public void OnSpotAngleChanged(float spotAngle)
        {
            if (_light == null) return;
            _light.spotAngle = spotAngle;
        }

        /// <summary>
        /// Start and stop run the same code. Both push whatever IsOn holds at that moment onto
        /// Light.enabled.
        /// </summary>
        protected override void OnStartComponent()
        {
            LogHelper.LogWarning("OnStartComponent " + this.GetType().Name, gameObject);
            OnIsOnChanged(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning("OnStopComponent " + this.GetType().Name, gameObject);
            OnIsOnChanged(IsOn);
        }

        /// <summary>
        /// Reset reapplies the values captured in SetLightData, including the enabled state from
        /// the original isOn. It does not change IsOn itself.
        /// </summary>
        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning("OnResetComponentToDefault " + this.GetType().Name, gameObject);
            SetupComponentDataDefault();
        }
    }
}
