/*
 * Copies fog settings data into a new FogSettings asset, hands that asset to the fog render
 * controller and registers the controller with the base category. Disabling unregisters the
 * controller. Setup reads every fog field from the data, so a FogSettingsData must be passed.
 */
using System.Threading.Tasks;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Fog;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using Scope = Elrenex.Core.Ioc.Scope;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class FogsCategory : EnvironmentCategory
    {
        private FogSettingsData _fogSettingsData;
        [Inject] private RenderFogController _renderFogController;
        public override async Task Setup(TypeEnvironment type, object data = null)
        {
            _fogSettingsData = data as FogSettingsData;
            // A fresh ScriptableObject is created on each Setup and receives the use flag, mode,
            // colour, density, start and end one field at a time.
            FogSettings fogSettings = ScriptableObject.CreateInstance<FogSettings>();

            fogSettings.IsUseFog = _fogSettingsData.IsUseFog;
            fogSettings.FogMode = _fogSettingsData.FogMode;
            fogSettings.FogColor = _fogSettingsData.FogColor;
            fogSettings.FogDensity = _fogSettingsData.FogDensity;
            fogSettings.FogStart = _fogSettingsData.FogStart;
            fogSettings.FogEnd = _fogSettingsData.FogEnd;

            _renderFogController.Setup(fogSettings);
            RegisterRenderController(_renderFogController);
        }
        protected override async Task EnableCategoryAsync()
        {
            await base.EnableCategoryAsync();
        }
        /// <summary>
        /// Only unregisters the controller before the base disable runs; no fog values are reset
        /// here.
        /// </summary>
        protected override async Task DisableCategoryAsync()
        {
            UnregisterRenderController(_renderFogController);
            await base.DisableCategoryAsync();
        }
    }
}
