/*
 * Assigns the skybox material and dims it with the time-of-day visibility. When a new material
 * arrives, the base values of the supported color properties are captured, or the intensity
 * properties if there are no color properties. Time changes then tween a single visibility scalar
 * from the material's current fraction of those bases to the target, rewriting every captured
 * property on each step. The captured bases are what later fades scale from, so a re-applied
 * material keeps them instead of reading back already-dimmed values. RegisterCallback and
 * UnRegisterCallback attach and detach the settings and time handlers.
 */
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Skybox;
using System.Collections.Generic;
using DG.Tweening;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Features.CLIENT.Render
{
    public class RenderSkyboxController : MonoBehaviour
    {
        [SerializeField] [Inject] private GlobalSettingsManager _globalSettingsManager;

        [Header("Skybox Material")]
        [SerializeField] private Material _skyboxMaterial; // Skybox material reference
        /// <summary>
        /// The first captured color property's base value; reset to white whenever the captured
        /// state is cleared.
        /// </summary>
        public Color _curentColor;
        
        /// <summary>
        /// Full-visibility base values that every fade scales from.
        /// </summary>
        private readonly List<ColorPropertyState> _timeColorProperties = new();
        private readonly List<FloatPropertyState> _timeIntensityProperties = new();
        private Tween _tween;
        private EnvironmentFactorResolutionProfile _factorResolutionProfile;
        /// <summary>
        /// Checked in this order; the first property present becomes the reference that
        /// ResolveCurrentVisibility reads.
        /// </summary>
        private static readonly string[] TimeColorProperties =
        {
            "_Tint",
            "_SkyTint",
            "_BaseColor",
            "_Color",
            "_Cubemap_Color",
            "_Color1",
            "_Color2",
        };
        /// <summary>
        /// Only used when the material has none of the color properties above.
        /// </summary>
        private static readonly string[] TimeIntensityProperties =
        {
            "_Exposure",
            "_Intensity",
        };
        
        public void Setup(SkyboxSettings skyboxSettings)
        {
            var skyboxMaterial = skyboxSettings?.Material;
            // Validate skybox material
            if (skyboxMaterial == null)
            {
                // A null material also drops the captured bases and stops any fade, so later time
                // changes do nothing.
                ClearTimeProperties();
                LogHelper.LogError("Skybox material is null");
                return;
            }


            // Update global settings manager and apply changes
            _globalSettingsManager.UpdateSkyboxSetting(skyboxMaterial);
            OnSkyboxSettingsChanged(skyboxSettings);
        }

        public void RegisterCallback()
        {
            _globalSettingsManager.SubscribeSkyBoxSettingsOnChanged(OnSkyboxSettingsChanged);
            _globalSettingsManager.SubscribeTimeOnChanged(OnTimeSettingChanged);
        }

        public void UnRegisterCallback()
        {
            _globalSettingsManager.UnsubscribeSkyBoxSettingsOnChanged(OnSkyboxSettingsChanged);
            _globalSettingsManager.UnsubscribeTimeOnChanged(OnTimeSettingChanged);
            _tween?.Kill();
        }

        private void OnTimeSettingChanged(Elrenex.Core.Settings.Time.TimeSettings settings)
        {
            _factorResolutionProfile ??= EnvironmentFactorResolutionProfile.LoadOrCreateDefault();

            ApplyTimeVisibility(_factorResolutionProfile.ResolveSkyboxTimeVisibility(settings.IntensityFactor));
        }

        private void OnSkyboxSettingsChanged(SkyboxSettings skyboxSettings)
        {
            var previousMaterial = _skyboxMaterial;
            _skyboxMaterial = skyboxSettings?.Material;
            if (_skyboxMaterial == null)
            {
                ClearTimeProperties();
                LogHelper.LogError("Skybox material is null");
                return;
            }

            // The same material keeps its captured base values, since its current values may be faded.
            if (_skyboxMaterial == previousMaterial && (_timeColorProperties.Count > 0 || _timeIntensityProperties.Count > 0))
            {
                RenderSettings.skybox = _skyboxMaterial;
                return;
            }

            // The bases are captured before the material becomes the active skybox.
            CaptureTimeProperties(_skyboxMaterial);
            RenderSettings.skybox = _skyboxMaterial;
        }

        private void CaptureTimeProperties(Material material)
        {
            ClearTimeProperties();

            foreach (var propertyName in TimeColorProperties)
            {
                if (!material.HasProperty(propertyName))
                    continue;

                var color = material.GetColor(propertyName);
                _timeColorProperties.Add(new ColorPropertyState(propertyName, color));

                if (_timeColorProperties.Count == 1)
                    _curentColor = color;
            }

            // Intensity properties are captured only when no color property exists, so each
            // material is dimmed either by color or by intensity, never both.
            if (_timeColorProperties.Count == 0)
            {
                foreach (var propertyName in TimeIntensityProperties)
                {
                    if (!material.HasProperty(propertyName))
                        continue;

                    _timeIntensityProperties.Add(new FloatPropertyState(propertyName, material.GetFloat(propertyName)));
                }
            }

            if (_timeColorProperties.Count == 0 && _timeIntensityProperties.Count == 0)
            {
                LogHelper.LogWarning(
                    $"Skybox material [{material.name}] shader [{material.shader?.name ?? "<null>"}] has no supported color or intensity property for Time modulation.");
            }
        }

        private void ClearTimeProperties()
        {
            _tween?.Kill();
            _tween = null;
            _timeColorProperties.Clear();
            _timeIntensityProperties.Clear();
            _curentColor = Color.white;
        }

        private void ApplyTimeVisibility(float visibility)
        {
            var material = RenderSettings.skybox;
            // The fade works on the active RenderSettings.skybox, and does nothing when no bases
            // were captured.
            if (material == null || (_timeColorProperties.Count == 0 && _timeIntensityProperties.Count == 0))
                return;

            // Starting from the current fraction lets a new fade continue from a partly dimmed
            // state. Example: a base exposure of 1.3 with a current value of 0.65 starts at 0.5.
            var startVisibility = ResolveCurrentVisibility(material);
            var targetVisibility = Mathf.Clamp01(visibility);

            _tween?.Kill();
            // The tween animates the visibility scalar, not the properties; each step writes all
            // captured properties from their bases.
            _tween = DOTween.To(() => startVisibility,
                    value => ApplyVisibilityToMaterial(material, value),
                    targetVisibility,
                    0.5f)
                .SetEase(Ease.InOutSine);
        }

        private float ResolveCurrentVisibility(Material material)
        {
            if (_timeIntensityProperties.Count > 0)
            {
                var intensityProperty = _timeIntensityProperties[0];
                // A near-zero base would make the ratio meaningless, so it falls through to the
                // color check, and finally to full visibility.
                if (intensityProperty.BaseValue > Mathf.Epsilon)
                    return Mathf.Clamp01(material.GetFloat(intensityProperty.Name) / intensityProperty.BaseValue);
            }

            if (_timeColorProperties.Count > 0)
            {
                var colorProperty = _timeColorProperties[0];
                // Example: with a base of (0.8, 0.4, 0.2) the maximum is 0.8, and a current
                // maximum of 0.2 gives a visibility of 0.25.
                var baseMax = colorProperty.BaseValue.maxColorComponent;
                if (baseMax > Mathf.Epsilon)
                    return Mathf.Clamp01(material.GetColor(colorProperty.Name).maxColorComponent / baseMax);
            }

            return 1f;
        }

        private void ApplyVisibilityToMaterial(Material material, float visibility)
        {
            foreach (var colorProperty in _timeColorProperties)
            {
                // Alpha keeps its base value so only the color channels fade.
                var darkColor = new Color(0f, 0f, 0f, colorProperty.BaseValue.a);
                material.SetColor(colorProperty.Name, Color.Lerp(darkColor, colorProperty.BaseValue, visibility));
            }

            foreach (var intensityProperty in _timeIntensityProperties)
            {
                // Scales each intensity linearly from 0 at visibility 0 up to its base value at
                // visibility 1.
                material.SetFloat(intensityProperty.Name, Mathf.Lerp(0f, intensityProperty.BaseValue, visibility));
            }
        }

        /// <summary>
        /// An immutable pair of a property name and its captured base value.
        /// </summary>
        private readonly struct ColorPropertyState
        {
            public readonly string Name;
            public readonly Color BaseValue;

            public ColorPropertyState(string name, Color baseValue)
            {
                Name = name;
                BaseValue = baseValue;
            }
        }

        private readonly struct FloatPropertyState
        {
            public readonly string Name;
            public readonly float BaseValue;

            public FloatPropertyState(string name, float baseValue)
            {
                Name = name;
                BaseValue = baseValue;
            }
        }
    }
}
