/*
 * Builds LightSettings from light settings data, binds them to the scene object named "Directional
 * Light" through the light render controller, and registers that controller. Enable and disable
 * switch that light's enabled flag through the controller, and disable also unregisters the
 * controller. The class also answers field lookups by name: float values for the two intensities
 * and string values for the two colours, read directly from the stored data.
 */
using System.Threading.Tasks;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings.Factor;
using Elrenex.Core.Settings.Light;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using Scope = Elrenex.Core.Ioc.Scope;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class LightingCategory : EnvironmentCategory, ISettingFieldContribution<float>, ISettingFieldContribution<string>
    {
        private LightSettingsData _lightSettingsData;
        [Inject] private RenderLightController _renderLightController;
        public override async Task Setup(TypeEnvironment type, object data = null)
        {
            // The base Setup is awaited before the data is read.
            await base.Setup(type, data);

            _lightSettingsData = data as LightSettingsData;

            // Ambient and directional intensity and colour are copied into a new LightSettings
            // instance for the controller.
            LightSettings _lightSettings = ScriptableObject.CreateInstance<LightSettings>();
            _lightSettings.AmbientIntensity = _lightSettingsData.AmbientIntensity;
            _lightSettings.AmbientColor = _lightSettingsData.AmbientColor;
            _lightSettings.DirectionalLightIntensity = _lightSettingsData.DirectionalLightIntensity;
            _lightSettings.DirectionalLightColor = _lightSettingsData.DirectionalLightColor;

            // GameObject.Find matches an active object by exact name. If the object or its Light
            // component is missing, Setup returns before the controller is set up or registered.
            var lightObj = GameObject.Find("Directional Light");
            if (lightObj is null)
            {
                return;
            }
            var light = lightObj.GetComponent<Light>();
            if (light != null)
            {
                _renderLightController.Setup(light, _lightSettings);
            }
            else
            {
                return;
            }

            RegisterRenderController(_renderLightController);
        }

        /// <summary>
        /// The controller is unregistered before the light is switched off; a missing controller or
        /// light only produces a warning.
        /// </summary>
        protected override async Task DisableCategoryAsync()
        {
            UnregisterRenderController(_renderLightController);
            if (_renderLightController != null && _renderLightController.DirectionalLight != null)
            {
                _renderLightController.DirectionalLight.enabled = false;
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] DirectionalLight or RenderLightController is null in DisableCategoryAsync.");
            }
            await base.DisableCategoryAsync();
                
        }

        /// <summary>
        /// Re-enables the light the controller stored during Setup; if Setup returned early, the
        /// controller may hold no light and a warning is logged instead.
        /// </summary>
        protected override async Task EnableCategoryAsync()
        {
            if (_renderLightController != null && _renderLightController.DirectionalLight != null)
            {
                _renderLightController.DirectionalLight.enabled = true;
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] DirectionalLight or RenderLightController is null in EnableCategoryAsync.");
            }
            await base.EnableCategoryAsync();
         
        }

        /// <summary>
        /// This explicit interface implementation is reached only through an
        /// ISettingFieldContribution&lt;float&gt; reference. Keys come from nameof on LightSettings
        /// members, so they follow renames; any other name yields 0. It reads _lightSettingsData,
        /// which Setup sets.
        /// </summary>
        float ISettingFieldContribution<float>.GetContributionFor(string fieldName)
        {
            return fieldName switch
            {
                nameof(LightSettings.AmbientIntensity) => _lightSettingsData.AmbientIntensity,
                nameof(LightSettings.DirectionalLightIntensity) => _lightSettingsData.DirectionalLightIntensity,
                _ => 0f
            };
        }

        /// <summary>
        /// This is the string counterpart: AmbientColor and DirectionalLightColor return the stored
        /// colour strings, and any other name yields an empty string.
        /// </summary>
        string ISettingFieldContribution<string>.GetContributionFor(string fieldName)
        {
            return fieldName switch
            {
                nameof(LightSettings.AmbientColor) => _lightSettingsData.AmbientColor,
                nameof(LightSettings.DirectionalLightColor) => _lightSettingsData.DirectionalLightColor,
                _ => ""
            };
        }
    }
}
