/*
 * Applies light settings to a directional light and to the scene's ambient lighting, and fades
 * both toward black as the time-of-day visibility drops. Setup records the light's current values
 * as fallbacks, pushes the settings to GlobalSettingsManager and applies them. Each later
 * light-settings change becomes the new baseline. Time changes tween the light and ambient values
 * from wherever they are toward that baseline scaled by the resolved visibility. RegisterCallback
 * and UnRegisterCallback attach and detach both handlers, and UnRegisterCallback also stops any
 * running tweens.
 */
using DG.Tweening;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Light;
using Elrenex.Shared.Utils;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace Elrenex._App.Features.CLIENT.Render
{
    public class RenderLightController : MonoBehaviour
    {
        /// <summary>
        /// Must be injected before Setup or RegisterCallback is called, because both use it
        /// directly.
        /// </summary>
        [Inject] private readonly GlobalSettingsManager _globalSettingsManager;

        public Light DirectionalLight;
        [SerializeField] private float transitionDuration = 1.5f;
        /// <summary>
        /// These defaults are the full-visibility baseline; OnTimeSettingChanged scales them and
        /// OnLightSettingChanged replaces them.
        /// </summary>
        private Color defaultAmbientColor;
        private Color defaultDirectionalColor;
        private float defaultIntensity;
        private float defaultAmbientIntensity;


        /// <summary>
        /// Kept so a new time change or unregistering can kill an in-progress fade.
        /// </summary>
        private Tween _intensityTween;
        private Tween _ambientIntensityTween;
        private Tween _ambientTween;
        private Tween _directionalColorTween;
        private EnvironmentFactorResolutionProfile _factorResolutionProfile;

        public void Setup(Light directionalLight, LightSettings lightSettings)
        {
            DirectionalLight = directionalLight;
            defaultDirectionalColor = directionalLight.color;
            defaultAmbientColor = RenderSettings.ambientLight;
            defaultIntensity = directionalLight.intensity;
            // A color with zero alpha is replaced by white so it is not used as the fallback
            // directional color.
            if (defaultDirectionalColor.a == 0)
                defaultDirectionalColor = Color.white;


            // The settings are stored in the manager and also applied immediately, so the light is
            // correct even before any change event arrives.
            _globalSettingsManager.UpdateLightSetting(lightSettings);
            OnLightSettingChanged(lightSettings);
        }

        public void RegisterCallback()
        {
            _globalSettingsManager.SubscribeLightSettingsOnChanged(OnLightSettingChanged);
            _globalSettingsManager.SubscribeTimeOnChanged(OnTimeSettingChanged);
        }

        public void UnRegisterCallback()
        {
            _globalSettingsManager.UnsubscribeLightSettingsOnChanged(OnLightSettingChanged);
            _globalSettingsManager.UnsubscribeTimeOnChanged(OnTimeSettingChanged);
            _intensityTween?.Kill();
            _ambientIntensityTween?.Kill();
            _ambientTween?.Kill();
            _directionalColorTween?.Kill();
        }


        private void OnLightSettingChanged(LightSettings lightSettings)
        {
            RenderSettings.ambientMode = AmbientMode.Trilight;

            // An empty color string keeps the previous baseline, so the first fallback comes from
            // the values Setup captured.
            var color = !string.IsNullOrEmpty(lightSettings.AmbientColor)
                ? GlobalHelper.ConvertStringToColor(lightSettings.AmbientColor)
                : defaultAmbientColor;
            // Negative intensities are clamped to 0.
            var AmbientIntensity = math.max(0, lightSettings.AmbientIntensity);
            defaultAmbientIntensity = AmbientIntensity;
            defaultAmbientColor = color;
            var directionalLightColor = !string.IsNullOrEmpty(lightSettings.DirectionalLightColor)
                ? GlobalHelper.ConvertStringToColor(lightSettings.DirectionalLightColor)
                : defaultDirectionalColor;
            defaultDirectionalColor = directionalLightColor;
            var directionalLightIntensity = math.max(0, lightSettings.DirectionalLightIntensity);
            defaultIntensity = directionalLightIntensity;

            DirectionalLight.intensity = directionalLightIntensity;
            DirectionalLight.color = directionalLightColor;
            RenderSettings.ambientLight = color;
            RenderSettings.ambientIntensity = AmbientIntensity;
        }

        private void OnTimeSettingChanged(Elrenex.Core.Settings.Time.TimeSettings settings)
        {
            // The profile is loaded on the first time change and reused afterwards.
            _factorResolutionProfile ??= EnvironmentFactorResolutionProfile.LoadOrCreateDefault();

            var visibility = _factorResolutionProfile.ResolveTimeVisibility(settings.IntensityFactor);
            
            Color darkColor = Color.black;
            
            // Lerp clamps visibility to 0..1. Example: at 0.5, the ambient color is halfway to
            // black and the intensity is half the default; at 0, everything is black and at zero
            // intensity.
            Color ambientTarget = Color.Lerp(darkColor, defaultAmbientColor, visibility);
            Color directionalTarget = Color.Lerp(darkColor, defaultDirectionalColor, visibility);
            
            float intensityTarget = Mathf.Lerp(0f, defaultIntensity, visibility);
            float ambientIntensityTarget = Mathf.Lerp(0f, defaultAmbientIntensity, visibility);

            // Running fades are killed so they do not keep writing the same properties against the
            // new targets.
            _intensityTween?.Kill();
            _ambientIntensityTween?.Kill();
            _ambientTween?.Kill();
            _directionalColorTween?.Kill();

            // Each tween starts from the live value, so a change mid-fade continues smoothly from
            // where the light currently is.
            _intensityTween = DOTween.To(() => DirectionalLight.intensity, 
                    x => DirectionalLight.intensity = x, 
                    intensityTarget, 
                    transitionDuration)
                .SetEase(Ease.InOutSine);

            _ambientIntensityTween =
                DOTween.To(() => RenderSettings.ambientIntensity, x => RenderSettings.ambientIntensity = x,
                        ambientIntensityTarget,
                        transitionDuration)
                    .SetEase(Ease.InOutSine);

            _ambientTween = DOTween.To(() => RenderSettings.ambientLight, x => RenderSettings.ambientLight = x,
                    ambientTarget,
                    transitionDuration)
                .SetEase(Ease.InOutSine);

            _directionalColorTween = DOTween.To(() => DirectionalLight.color, x => DirectionalLight.color = x,
                directionalTarget,
                transitionDuration)
                .SetEase(Ease.InOutSine);
        }
    }
}
