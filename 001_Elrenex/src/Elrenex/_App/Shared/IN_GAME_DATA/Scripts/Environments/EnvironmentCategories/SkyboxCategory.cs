/*
 * Downloads a skybox material by resource version and key and passes it to the global settings
 * manager. Setup then enables the category and sets up and registers the skybox render controller
 * from the manager's current skybox settings. Setup stops with a warning when the resource is
 * missing or its version or key is blank. Disable unregisters the controller, clears both
 * RenderSettings.skybox and the manager's skybox, and drops the stored data.
 */
using System.Threading.Tasks;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using Scope = Elrenex.Core.Ioc.Scope;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SkyboxCategory : EnvironmentCategory
    {
        [Inject] private ProcessingManagerForDownload _processingManager;
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        [SerializeField][Inject] private GlobalSettingsManager _globalSettings;
        [Inject] private RenderSkyboxController _renderSkyboxController;
        private SkyboxSettingsData _skyboxSettingsData;
        public override async Task Setup(TypeEnvironment type, object data = null)
        {
            await base.Setup(type, data);
            _skyboxSettingsData = data as SkyboxSettingsData;

            if (_skyboxSettingsData?.resource == null
                || string.IsNullOrWhiteSpace(_skyboxSettingsData.resource.version)
                || string.IsNullOrWhiteSpace(_skyboxSettingsData.resource.key))
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] Skybox resource data is missing.");
                return;
            }

            string version = _skyboxSettingsData.resource.version;
            string key = _skyboxSettingsData.resource.key;

            // The callback receives the loaded material and its id. A null material is logged as
            // an error and changes nothing; otherwise UpdateSkyboxSetting is wrapped by
            // Init_PrefabLoadAsync and Done_Success status updates.
            await _processingManager.DownloadAddressable<Material>(version, key, (material, goId) =>
            {
                if (material == null)
                {
                    LogHelper.LogError($"[{TypeEnvironment}] Loaded skybox material is null. version=[{version}] key=[{key}]");
                    return;
                }

                _processingManagerForComponent.UpdateStatus(
                    goId,
                    key,
                    WorldObjectStatus.Init_PrefabLoadAsync
                );
                _globalSettings.UpdateSkyboxSetting(material);
                _processingManagerForComponent.UpdateStatus(
                    goId,
                    key,
                    WorldObjectStatus.Done_Success
                );
            });
            // Enable category
            await EnableAsync(() => { });
            _renderSkyboxController.Setup(_globalSettings.GetSkyboxSettings());
            RegisterRenderController(_renderSkyboxController);
        }
        protected override async Task EnableCategoryAsync()
        {
            await base.EnableCategoryAsync();
        }

        protected override async Task DisableCategoryAsync()
        {
            UnregisterRenderController(_renderSkyboxController);

            if (_globalSettings != null)
            {
                // Unity's RenderSettings.skybox and the manager's stored skybox are both set to
                // null.
                RenderSettings.skybox = null;
                _globalSettings.UpdateSkyboxSetting(null);
                LogHelper.Log($"[{TypeEnvironment}] Skybox disabled and settings reset.");
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] GlobalSettingsManager is null in DisableCategoryAsync.");
            }
            _skyboxSettingsData = null;
            await base.DisableCategoryAsync();
        }
    }
}
