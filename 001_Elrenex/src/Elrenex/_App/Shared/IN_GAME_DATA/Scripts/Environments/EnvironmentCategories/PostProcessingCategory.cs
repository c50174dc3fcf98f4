/*
 * Applies bloom and post-processing settings data to the global settings manager and registers the
 * post-processing render controller's callback. When the data or its bloom block is absent, Setup
 * leaves the global settings untouched and registers no callback. Disable writes back a reset copy
 * with post-processing off and bloom values at 0, unregisters the callback and drops the stored
 * data. The float contribution lookup reports the three bloom values by field name.
 */
using System.Threading.Tasks;
using Elrenex._App.Core.Settings.PostProcessing;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Factor;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using Scope = Elrenex.Core.Ioc.Scope;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class PostProcessingCategory : EnvironmentCategory, ISettingFieldContribution<float>
    {
        private PostProcessingSettingsData _postProcessingSettings;
        [SerializeField][Inject] private GlobalSettingsManager _globalSettings;
        [Inject] private RenderPostProcesscingController _renderPostProcesscingController;

        public override async Task Setup(TypeEnvironment type, object data = null)
        {
            // The data is stored before the base Setup is awaited and stays stored even when the
            // early exit below is taken.
            _postProcessingSettings = data as PostProcessingSettingsData;
            await base.Setup(type, data);

            // Nếu data hoặc BloomSettings null thì thoát sớm
            if (_postProcessingSettings?.BloomSettings is null)
            {
                LogHelper.LogWarning($"[{type}] Post-processing setup skipped: settings or bloom data is null.");
                return;
            }

            // A new PostProcessingSettings instance carries the use flag and bloom intensity,
            // threshold and radius into UpdatePostProcessingSetting, and the callback is
            // registered only after that update.
            var _postProcessingSettingsNew = ScriptableObject.CreateInstance<PostProcessingSettings>();
            _postProcessingSettingsNew.IsUsePostProcessing = _postProcessingSettings.IsUsePostProcessing;
            _postProcessingSettingsNew.BloomIntensity = _postProcessingSettings.BloomSettings.BloomIntensity;
            _postProcessingSettingsNew.BloomThreshold = _postProcessingSettings.BloomSettings.BloomThreshold;
            _postProcessingSettingsNew.BloomRadius = _postProcessingSettings.BloomSettings.BloomRadius;
            _globalSettings.UpdatePostProcessingSetting(_postProcessingSettingsNew);
            _renderPostProcesscingController.RegisterCallback();
        }

        protected override async Task EnableCategoryAsync()
        {
            await base.EnableCategoryAsync();
        }

        /// <summary>
        /// Reads the current settings from the manager, turns the flag off, sets intensity,
        /// threshold and radius to 0 and writes them back. UnRegisterCallback runs whether or not
        /// the manager is present, and the stored data is cleared afterwards.
        /// </summary>
        protected override async Task DisableCategoryAsync()
        {
            if (_globalSettings != null)
            {
                var _postProcessingSettingsNew = _globalSettings.GetPostProcessingSettings();
                _postProcessingSettingsNew.IsUsePostProcessing = false;
                _postProcessingSettingsNew.BloomIntensity = 0f;
                _postProcessingSettingsNew.BloomThreshold = 0f;
                _postProcessingSettingsNew.BloomRadius = 0f;
                _globalSettings.UpdatePostProcessingSetting(_postProcessingSettingsNew);
                LogHelper.Log($"[{TypeEnvironment}] Post-processing disabled and settings reset.");
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] GlobalSettingsManager is null in DisableCategoryAsync.");
            }
            _renderPostProcesscingController.UnRegisterCallback();
            _postProcessingSettings = null ;
            await base.DisableCategoryAsync();
        }

        /// <summary>
        /// Keys come from nameof on PostProcessingSettings members, and other names yield 0. A
        /// matching name reads the stored data and its BloomSettings, so it needs Setup to have
        /// stored both; after DisableCategoryAsync the data is null.
        /// </summary>
        float ISettingFieldContribution<float>.GetContributionFor(string fieldName)
        {
            return fieldName switch
            {
                nameof(PostProcessingSettings.BloomIntensity) => _postProcessingSettings.BloomSettings.BloomIntensity,
                nameof(PostProcessingSettings.BloomThreshold) => _postProcessingSettings.BloomSettings.BloomThreshold,
                nameof(PostProcessingSettings.BloomRadius) => _postProcessingSettings.BloomSettings.BloomRadius,
                _ => 0f
            };
        }
    }
}
