/*
 * Applies fog settings to Unity's global RenderSettings and darkens the fog colour as the
 * time-of-day intensity changes. Setup records the scene's starting fog colour once, passes the
 * settings to GlobalSettingsManager, and then applies them directly. RegisterCallback and
 * UnRegisterCallback attach and detach the fog and time change handlers on that manager. A fog
 * change sets the base colour and stops any running tween. A time change tweens the fog colour
 * from its current value toward a blend of black and that base. Until a fog change has been
 * applied, currentFogBase is the zero colour.
 */
#region using

using System.Runtime.CompilerServices;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Fog;
using Elrenex.Core.Settings.Time;
using Elrenex.Shared.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using VContainer;

#endregion

namespace Elrenex._App.Features.CLIENT.Render
{
    public class RenderFogController : MonoBehaviour
    {
        [Inject] private GlobalSettingsManager _globalSettingsManager;

        /// <summary>
        /// Seconds that each time-driven fog colour tween lasts.
        /// </summary>
        [SerializeField] private float transitionDuration = 1.5f;
        private Color defaultFogColor;
        private Color currentFogBase;
        private Tween _tween;
        private bool _initialized = false;
        private EnvironmentFactorResolutionProfile _factorResolutionProfile;

        public void Setup(FogSettings settings)
        {
            // Captures the fallback colour only on the first Setup, so a later call does not
            // record a colour this component has already changed.
            if (!_initialized)
            {
                defaultFogColor = RenderSettings.fogColor;
                // Fallback if the scene has no fog color
                if (defaultFogColor.a == 0f)
                {
                    defaultFogColor = Color.white;
                }

                _initialized = true;
            }

            _globalSettingsManager.UpdateFogSetting(settings);
            // Applies the settings here as well, so the fog is set even if RegisterCallback has
            // not been called.
            OnFogSettingsChanged(settings);
        }

        public void RegisterCallback()
        {
            _globalSettingsManager.SubscribeFogSettingsOnChanged(OnFogSettingsChanged);
            _globalSettingsManager.SubscribeTimeOnChanged(OnTimeSettingChanged);
        }

        public void UnRegisterCallback()
        {
            _globalSettingsManager.UnsubscribeFogSettingsOnChanged(OnFogSettingsChanged);
            _globalSettingsManager.UnsubscribeTimeOnChanged(OnTimeSettingChanged);
        }

        private void OnFogSettingsChanged(FogSettings settings)
        {
            // Mode values 0, 1 and 2 map to Linear, Exponential and ExponentialSquared. Any other
            // value leaves RenderSettings.fogMode as it was.
            switch (settings.FogMode)
            {
                case 0:
                    RenderSettings.fogMode = FogMode.Linear;
                    break;
                case 1:
                    RenderSettings.fogMode = FogMode.Exponential;
                    break;
                case 2:
                    RenderSettings.fogMode = FogMode.ExponentialSquared;
                    break;
            }

            RenderSettings.fogStartDistance = settings.FogStart;
            RenderSettings.fogEndDistance = settings.FogEnd;
            RenderSettings.fog = settings.IsUseFog;
            RenderSettings.fogDensity = settings.FogDensity;

            // Set the "Collective Base" (Full Color) and apply it directly
            currentFogBase = !string.IsNullOrEmpty(settings.FogColor)
                ? GlobalHelper.ConvertStringToColor(settings.FogColor)
                : defaultFogColor;
            RenderSettings.fogColor = currentFogBase;

            // Stops any time tween that is still running, so it cannot overwrite the newly applied
            // base colour over the rest of its duration.
            _tween?.Kill();
        }

        /// <summary>
        /// When time changes, subtlely tint the collective base color to Black.
        /// </summary>
        private void OnTimeSettingChanged(TimeSettings settings)
        {
            // Loads the profile on first use and caches it for later time changes.
            _factorResolutionProfile ??= EnvironmentFactorResolutionProfile.LoadOrCreateDefault();
            var visibility = _factorResolutionProfile.ResolveTimeVisibility(settings.IntensityFactor);
            // Color.Lerp clamps visibility to 0..1. For example, with a base of (0.8,0.8,0.8,1)
            // and a visibility of 0.5, the target is (0.4,0.4,0.4,1).
            var targetColor = Color.Lerp(Color.black, currentFogBase, visibility);

            _tween?.Kill();
            // The getter reads the current fog colour as the starting point, so a new tween
            // continues from wherever the previous one was killed.
            _tween = DOTween.To(
                () => RenderSettings.fogColor,
                x => RenderSettings.fogColor = x,
                targetColor,
                transitionDuration
            ).SetEase(Ease.Linear);
        }
    }
}
