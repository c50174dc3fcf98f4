/*
 * Builds and runs one weather layer of the environment. Setup stores the settings, creates one
 * child EffectCategory per effect entry, and then creates a SOUND_WEATHER child that plays a
 * looping sound. Enabling starts every effect child at the same time and sets the sound up again
 * on the ENVIRONMENT mixer. Disabling stops and clears both mixer channels, destroys the children
 * and drops the settings, so a later enable only warns and calls the base unless Setup runs again.
 * The class also answers lookups by field name for light, bloom and color values taken from the
 * stored settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elrenex._App.Core.Settings.PostProcessing;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings.Factor;
using Elrenex.Core.Settings.Light;
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class WeatherCategory : EnvironmentCategory, ISettingFieldContribution<Vector3>, ISettingFieldContribution<float>, ISettingFieldContribution<string>
    {
        private WeatherSettings _weatherSettingsData;
        private GameObject _soundWeatherObj;
        private readonly List<EffectCategory> _effectCategories = new List<EffectCategory>();
        [Inject] private SoundsManager _soundsManager;

        public override async Task Setup(TypeEnvironment type, object data = null)
        {
            // The as cast gives null for any other data type. The base Setup still runs before the
            // null check, so the base part is set up even when the weather part is skipped.
            _weatherSettingsData = data as WeatherSettings;
            await base.Setup(type, data);

            if (_weatherSettingsData == null)
            {
                LogHelper.LogWarning($"[{type}] Weather setup skipped: settings data is null.");
                return;
            }
            
            // Effects are created before the sound child, and each step is awaited in turn.
            await GenerateEffects();
            await GenerateSoundWeather();
        }

        private async Task GenerateSoundWeather()
        {
            // The sound child is created even without AudioSettings, so enable and disable can use
            // it safely.
            _soundWeatherObj = new GameObject("SOUND_WEATHER");
            _soundWeatherObj.transform.SetParent(gameObject.transform, false);
            if (_weatherSettingsData.AudioSettings != null)
            {
                await SetupSoundAsync(_soundsManager,AudioMixerType.ENVIRONMENT_LOOP,_soundWeatherObj.transform,_weatherSettingsData.AudioSettings,(int)AudioSourceType.WALK_AREA);
            }
        }
        
        private async Task GenerateEffects()
        {
            if (_weatherSettingsData.EffectSettings == null) return;

            // Entries are set up one after another in list order, and each child is named by its
            // index, for example EFFECT_CATEGORY_0 and EFFECT_CATEGORY_1.
            for (int i = 0; i < _weatherSettingsData.EffectSettings.Count; i++)
            {
                var effectCategoryObj = new GameObject($"EFFECT_CATEGORY_{i}");
                effectCategoryObj.transform.SetParent(gameObject.transform, false);

                var effectCategory = effectCategoryObj.AddComponent<EffectCategory>();
                await effectCategory.Setup(TypeEnvironment.EFFECT, _weatherSettingsData.EffectSettings[i]);
                
                _effectCategories.Add(effectCategory);
            }
        }

        protected override async Task EnableCategoryAsync()
        {
            if (_weatherSettingsData == null)
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] WeatherSettingsData is null in EnableCategoryAsync.");
                await base.EnableCategoryAsync();
                return;
            }
            // All effect enables start at once and are awaited together. With no effects this
            // finishes at once.
            await Task.WhenAll(_effectCategories.Select(effect => effect.EnableAsync(null)));
            if (_soundsManager != null && _soundWeatherObj != null && _weatherSettingsData.AudioSettings!=null)
            {
                // Setup used the ENVIRONMENT_LOOP mixer, and enabling sets up the same audio
                // settings again on the ENVIRONMENT mixer.
                await SetupSoundAsync(_soundsManager,AudioMixerType.ENVIRONMENT,_soundWeatherObj.transform,_weatherSettingsData.AudioSettings,(int)AudioSourceType.ENVIRONMENT);
            }

            LogHelper.Log($"[{TypeEnvironment}] Weather effects and sound enabled.");

            await base.EnableCategoryAsync();
        }

        protected override async Task DisableCategoryAsync()
        {
            // Every effect finishes disabling before any of their objects are destroyed. Clearing
            // the list afterwards keeps a repeated disable from touching destroyed children.
            await Task.WhenAll(_effectCategories.Select(effect => effect.DisableAsync(null)));
            foreach (var effect in _effectCategories)
            {
                Destroy(effect.gameObject);
            }
            _effectCategories.Clear();
            
            if (_soundsManager != null)
            {
                // Both mixer channels used by this class are stopped and cleared, whichever one is
                // playing.
                _soundsManager.StopAudioSource(AudioMixerType.ENVIRONMENT_LOOP);
                _soundsManager.ClearData(AudioMixerType.ENVIRONMENT_LOOP);
                _soundsManager.StopAudioSource(AudioMixerType.ENVIRONMENT);
                _soundsManager.ClearData(AudioMixerType.ENVIRONMENT);
                LogHelper.Log($"[{TypeEnvironment}] Weather sound stopped.");
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] SoundsManager is null in DisableCategoryAsync.");
            }

            // Reset state
            _weatherSettingsData = null;
            if (_soundWeatherObj != null)
            {
                Destroy(_soundWeatherObj);
            }
            _soundWeatherObj = null;
            
            LogHelper.Log($"[{TypeEnvironment}] Weather effects and sound disabled.");

            await base.DisableCategoryAsync();
            
        }
        
        Vector3 ISettingFieldContribution<Vector3>.GetContributionFor(string fieldName)
        {
            // Every field name gets a zero vector, so weather adds nothing to any Vector3 field.
            return new Vector3(0,0,0);
        }

        float ISettingFieldContribution<float>.GetContributionFor(string fieldName)
        {
            // Known names read the stored settings, so they need Setup to have stored non-null
            // data with light and post-processing parts. Unknown names return 0 without touching
            // the settings.
            return fieldName switch
            {
                nameof(LightSettings.DirectionalLightIntensity) => _weatherSettingsData.LightSettings
                    .DirectionalLightIntensity,
                nameof(LightSettings.AmbientIntensity) => _weatherSettingsData.LightSettings.AmbientIntensity,
                    
                nameof(PostProcessingSettings.BloomIntensity) => _weatherSettingsData.PostProcessingSettings.BloomSettings.BloomIntensity,
                nameof(PostProcessingSettings.BloomThreshold) => _weatherSettingsData.PostProcessingSettings.BloomSettings.BloomThreshold,
                nameof(PostProcessingSettings.BloomRadius) => _weatherSettingsData.PostProcessingSettings.BloomSettings.BloomRadius,
                _ => 0f
            };
        }

        

        string ISettingFieldContribution<string>.GetContributionFor(string fieldName)
        {
            // The color values are returned as the strings stored in the light settings. Any other
            // name gives an empty string.
            return fieldName switch
            {
                nameof(LightSettings.AmbientColor) => _weatherSettingsData.LightSettings.AmbientColor,
                nameof(LightSettings.DirectionalLightColor) => _weatherSettingsData.LightSettings.DirectionalLightColor,
                _ => ""
            };
        }
        
        
    }
}
