/*
 * Runs the life of one loaded environment, from building its categories through stage lights to
 * shutdown. InitializeAsync creates one child GameObject per category whose settings the
 * environment data holds and sets them up at the same time. It then merges the base light and
 * post-processing with the active weather into GlobalSettingsManager, starts background sound,
 * builds the stage-light layout from JSON and enables the categories. Stage-light timelines are
 * accepted only after the layout builder is active, and runtime objects are found by exact name
 * under the parent so a rebuild reuses one and destroys the rest. ShutdownAsync undoes this in
 * order and nulls the shared references, so the controller cannot be initialized again afterwards.
 * SetMusicPlaybackState swaps the time settings' CurrentTime while music plays and restores it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Gilzoide.UpdateManager;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor;
using StagelightEntitySystemRefactor;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using Elrenex._App.Core.Settings.PostProcessing;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories;
using Elrenex.Core.GameState;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Light;
using Elrenex.Core.Settings.Sound;
using Elrenex.Core.Settings.Time;
using Elrenex.Core.Foundation;
using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Client.StageLight;
using Elrenex.Shared.Datas;
using SkyboxCategory = Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories.SkyboxCategory;
using Elrenex.Core.Log;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace  Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    public class EnvironmentController : IEnvironmentController
    {
        // Lưu tham chiếu đến delegate để unsubscribe chính xác
        private Action<string> _genreChangedHandler;
        /// <summary>
        /// Cleared, like the genre handler, by RemoveNetworkAudioSourceListeners once the
        /// categories have been disabled.
        /// </summary>
        private Action _songStoppedHandler;
        /// <summary>
        /// Loaded on the first ResolveEnvironmentFactors call and kept for every later resolve.
        /// </summary>
        private EnvironmentFactorResolutionProfile _factorResolutionProfile;
        /// <summary>
        /// The weather that later resolves combine with the base settings. SetupWeatherCategory and
        /// WeatherCategory set it, and ClearEnvironmentFactors resets it to null, after which
        /// resolves run with no weather.
        /// </summary>
        private WeatherSettings _activeWeatherSettings;
        private SoundsManager _soundsManager;
        private IEnvironment _environment;
        private GlobalSettingsManager _globalSettingsManager;
        private EnvironmentManager _environmentManager;
        /// <summary>
        /// The value written into the time settings' CurrentTime for as long as
        /// SetMusicPlaybackState reports music playing.
        /// </summary>
        private const float MusicPlayingEnvironmentTime = 10f;
        /// <summary>
        /// A separate flag is needed because a saved time of 0 must still be restored. The flag,
        /// not the float's value, tells whether a saved time exists.
        /// </summary>
        private bool _hasPreMusicCurrentTime;
        private float _preMusicCurrentTime;
        private const string StageLightLogPrefix = "[STAGE_LIGHT_SYSTEM_RUNTIME]";
        private const string StageLightDiagPrefix = "[STAGE_LIGHT_LIFECYCLE_DIAG]";
        /// <summary>
        /// Both names are matched exactly (ordinal) against children of the runtime parent, so
        /// changing them means earlier objects are no longer found for reuse or cleanup.
        /// </summary>
        private const string StageLightBuilderObjectName = "VLBE Builder Group Light";
        private const string StageLightTimelineObjectName = "StageLightRefactorRunner";
        private GameObject _stageLightBuilderRuntimeObject;
        private GameObject _stageLightTimelineRuntimeObject;
        private BuilderGroupLightRuntime.Authoring _stageLightBuilderRuntime;
        private StageLightTimelineAuthoringRuntime _stageLightTimelineRuntime;
        /// <summary>
        /// Set at the start of stage-light setup and cleared whenever a cleanup destroys objects.
        /// While it is null, CanApplyStageLightTimelineNow and EnsureStageLightTimelineRuntimeReady
        /// both fail.
        /// </summary>
        private Transform _stageLightRuntimeParent;
        /// <summary>
        /// Disables every non-null category at the same time and waits for all of them. A failure
        /// is logged, not rethrown, and onComplete runs on every path. The two early returns skip
        /// the listener removal below.
        /// </summary>
        public async Task DisableAllCategoriesAsync(Action onComplete = null)
        {
            if (_environment?.Categories == null)
            {
                LogHelper.LogWarning("_environment.Categories is null or not initialized.");
                onComplete?.Invoke();
                return;
            }

            var categoryTasks = _environment.Categories.Values
                .Where(c => c != null)
                .Select(c => c.DisableAsync())
                .ToArray();

            if (categoryTasks.Length == 0)
            {
                LogHelper.LogWarning("No valid categories to disable.");
                onComplete?.Invoke();
                return;
            }

            try
            {
                // Awaiting WhenAll rethrows only the first inner exception, so when several
                // categories fail only one message is logged here.
                await Task.WhenAll(categoryTasks);
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error disabling categories: {ex.Message}");
            }

            RemoveNetworkAudioSourceListeners();

            onComplete?.Invoke();
        }

        private void RemoveNetworkAudioSourceListeners()
        {
            // Both events were subscribed with the same delegate, so it is removed from each.
            // Nulling the field makes a second call do nothing.
            if (_genreChangedHandler != null)
            {
                NetworkAudioManager.OnGenreChanged -= _genreChangedHandler;
                NetworkAudioManager.OnSongResumed -= _genreChangedHandler;
                _genreChangedHandler = null;
            }

            if (_songStoppedHandler != null)
            {
                NetworkAudioManager.OnSongStopped -= _songStoppedHandler;
                _songStoppedHandler = null;
            }
        }

        /// <summary>
        /// Starts EnableAsync on every non-null category, keeping each task paired with its key so
        /// a failure can be reported by category type. onComplete is called on success, on failure
        /// and on both early returns.
        /// </summary>
        public async Task EnableAllCategoriesAsync(Action onComplete = null)
        {
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "EnableAllCategoriesAsyncStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");
            if (_environment?.Categories == null)
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "EnableAllCategoriesAsyncSkippedNullCategories",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
                LogHelper.LogError("_environment.Categories is null or not initialized.");
                onComplete?.Invoke();
                return;
            }

            // A category whose EnableAsync returns null is dropped here, so it is neither awaited
            // nor counted in the task total.
            var categoryTasks = _environment.Categories
                .Where(kvp => kvp.Value != null)
                .Select(kvp => (kvp.Key, Task: kvp.Value.EnableAsync()))
                .Where(item => item.Task != null)
                .ToArray();

            if (categoryTasks.Length == 0)
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "EnableAllCategoriesAsyncSkippedNoTasks",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
                LogHelper.LogWarning("No valid tasks found for enabling categories.");
                onComplete?.Invoke();
                return;
            }

            try
            {
                var tasks = categoryTasks.Select(item => item.Task).ToArray();
                await Task.WhenAll(tasks);
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "EnableAllCategoriesAsyncTasksDone",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} tasks={tasks.Length}");
            }
            catch
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "EnableAllCategoriesAsyncFaulted",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} tasks={categoryTasks.Length}");
                // Every task has finished once WhenAll throws, so IsFaulted is final here and each
                // failed category is logged, not only the first.
                foreach (var item in categoryTasks)
                {
                    if (item.Task.IsFaulted && item.Task.Exception != null)
                    {
                        LogHelper.LogError($"Failed to enable category {item.Key}: {item.Task.Exception.InnerException?.Message ?? item.Task.Exception.Message}");
                    }
                }
            }

            onComplete?.Invoke();
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "EnableAllCategoriesAsyncComplete",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
        }

        /// <summary>
        /// Creates a category only for settings that are present and awaits all setups together.
        /// Factors are resolved only after every category exists, because the TIME check and the
        /// weather chosen during setup feed into that resolve. Example: data with only
        /// LightSettings and FogSettings yields two tasks, LIGHTING and FOG, then a resolve with no
        /// weather unless some was set before.
        /// </summary>
        private async Task GenerateEnvironmentCategories(Transform parent)
        {
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "GenerateEnvironmentCategoriesStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} parent={(parent != null ? parent.name : "<null>")}");
            if (parent == null)
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateEnvironmentCategoriesSkippedNullParent",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
                LogHelper.LogError("Parent Transform is null.");
                return;
            }

            var tasks = new List<Task>();

            // Terrain is set up synchronously and outside the category tasks, whenever the scene
            // holds an object named "Terrain".
            if (GameObject.Find("Terrain") != null)
            {
                SetupTerrain();
            }

            if (_environment.EnvironmentData?.LightSettings != null)
            {
                tasks.Add(GenerateCategory<LightingCategory>(parent, TypeEnvironment.LIGHTING, SetupLightingCategory));
            }

            // Needs at least one weather entry. SetupWeatherCategory then also needs one of them
            // marked IsDefault.
            if (_environment.EnvironmentData?.WeatherSettings?.Any() == true)
            {
                tasks.Add(GenerateCategory<WeatherCategory>(parent, TypeEnvironment.WEATHER, SetupWeatherCategory));
            }

            if (_environment.EnvironmentData?.SkyboxSettings != null)
            {
                // A skybox category is created only when the skybox settings also carry a
                // resource. Settings without one produce no SKYBOX entry.
                if (_environment.EnvironmentData?.SkyboxSettings.resource != null)
                {
                    tasks.Add(GenerateCategory<SkyboxCategory>(parent, TypeEnvironment.SKYBOX, SetupSkyboxCategory));
                }
            }

            if (_environment.EnvironmentData?.PostProcessingSettings != null)
            {
                tasks.Add(GenerateCategory<PostProcessingCategory>(parent, TypeEnvironment.POST_PROCESSING, SetupPostProcessingCategory));
            }

            if (_environment.EnvironmentData?.FogSettings != null)
            {
                tasks.Add(GenerateCategory<FogsCategory>(parent, TypeEnvironment.FOG, SetupFogsCategory));
            }

            if (_environment.EnvironmentData?.TimeSettings != null)
            {
                tasks.Add(GenerateCategory<TimeCategory>(parent, TypeEnvironment.TIME, SetupTimeCategory));
            }

            if (tasks.Any())
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateEnvironmentCategoriesAwaitTasks",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} tasks={tasks.Count}");
                // GenerateCategory catches its own exceptions, so this await does not throw for a
                // failed category setup.
                await Task.WhenAll(tasks);
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateEnvironmentCategoriesTasksDone",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} tasks={tasks.Count}");
            }
            else
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateEnvironmentCategoriesNoTasks",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
                LogHelper.LogWarning("No categories generated due to missing settings data.");
            }

            ResolveEnvironmentFactors();
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "ResolveEnvironmentFactorsDone",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");

            if (_environment.EnvironmentData?.BgSoundSettings != null)
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateBackgroundSoundStart",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
                // Starts the background sound without waiting for its download, so this method
                // returns before playback begins.
                GenerateSoundBackground(AudioMixerType.SOUND_BGM, parent);
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateBackgroundSoundDone",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
            }
        }

        /// <summary>
        /// Turns the light groups on the "GroupsStageLight" object on or off to match whether a
        /// NetworkAudioManager is playing. If either object or the component is missing, nothing
        /// changes.
        /// </summary>
        private void ApplyConfigSettings()
        {
            var advancedBeatControllerGameObject = GameObject.Find("GroupsStageLight");
            var beatSync = UnityEngine.Object.FindAnyObjectByType<NetworkAudioManager>();

            if (advancedBeatControllerGameObject != null && beatSync != null)
            {
                var advancedBeatController = advancedBeatControllerGameObject.GetComponent<AdvancedBeatController>();
                advancedBeatController?.EnableLightGroups(beatSync.IsPlaying);
            }
        }

        /// <summary>
        /// Creates a GameObject named after the type (for example "WEATHER_CATEGORY") with the
        /// category component and an Injector, then runs the setup delegate. Any exception is
        /// logged and swallowed.
        /// </summary>
        private async Task GenerateCategory<T>(Transform parent, TypeEnvironment type, Func<T, Task> setupAction)
            where T : Component, IEnvironmentCategory
        {
            try
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateCategoryStart",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} type={type}");
                var categoryObject = new GameObject($"{type}_CATEGORY");
                var category = categoryObject.AddComponent<T>();
                categoryObject.AddComponent<Injector>();
                // Passing false keeps the new object's local position, rotation and scale relative
                // to the parent rather than its world pose.
                categoryObject.transform.SetParent(parent, false);

                // The category is registered before its setup runs, so one whose setup throws
                // stays in Categories and is later enabled, disabled and destroyed with the rest.
                // An existing entry of the same type is overwritten without its object being
                // destroyed.
                _environment.Categories[type] = category;

                if (setupAction != null)
                {
                    SceneTransitionFlowLogger.Log(
                        nameof(EnvironmentController),
                        "SetupCategoryStart",
                        $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} type={type}");
                    await setupAction(category);
                    SceneTransitionFlowLogger.Log(
                        nameof(EnvironmentController),
                        "SetupCategoryDone",
                        $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} type={type}");
                }

                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateCategoryDone",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} type={type}");
            }
            catch (Exception ex)
            {
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "GenerateCategoryFailed",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} type={type} error={ex.Message}");
                LogHelper.LogError($"Failed to generate category {type}: {ex.Message}");
            }
        }
        private async Task SetupTimeCategory(TimeCategory category)
=> await category.Setup(TypeEnvironment.TIME, _environment.EnvironmentData.TimeSettings);

        private async Task SetupLightingCategory(LightingCategory category)
            => await category.Setup(TypeEnvironment.LIGHTING, _environment.EnvironmentData.LightSettings);

        private async Task SetupSkyboxCategory(SkyboxCategory category)
            => await category.Setup(TypeEnvironment.SKYBOX, _environment.EnvironmentData.SkyboxSettings);

        /// <summary>
        /// Uses the first weather entry marked IsDefault. If none is marked, the exception is
        /// caught by GenerateCategory, so WEATHER stays registered without setup and
        /// _activeWeatherSettings is left unchanged.
        /// </summary>
        private async Task SetupWeatherCategory(WeatherCategory category)
        {
            var weatherSetting = _environment.EnvironmentData.WeatherSettings
                .FirstOrDefault(x => x.IsDefault)
                ?? throw new InvalidOperationException("No default weather settings found.");

            _activeWeatherSettings = weatherSetting;

            await category.Setup(TypeEnvironment.WEATHER, weatherSetting);
        }
        /// <summary>
        /// Replaces the weather at runtime: the category is disabled, set up again with the new
        /// settings, the factors are resolved again so light and post-processing include the new
        /// weather, and the category is re-enabled. A WEATHER entry must already exist, because the
        /// dictionary indexer throws for a missing key.
        /// </summary>
        public async Task WeatherCategory(WeatherSettings weatherSettings)
        {
            var weatherCategory = _environment.Categories[TypeEnvironment.WEATHER] as WeatherCategory;
            await weatherCategory.DisableAsync();
            await weatherCategory.Setup(TypeEnvironment.WEATHER, weatherSettings);
            _activeWeatherSettings = weatherSettings;
            ResolveEnvironmentFactors();
            weatherCategory.gameObject.name = $"{TypeEnvironment.WEATHER}_CATEGORY_{1}";
            await weatherCategory.EnableAsync();
        }

        private void SetupTerrain()
        {
            var terrain = GameObject.Find("Terrain");
            // Enabling builds the patch meshes from the heightmap.
            _ = terrain.AddComponent<TerrainClipmapConverter>().EnableAsync();
            // The terrain becomes a teleport target only for interactors on the "Teleport"
            // interaction layer.
            terrain.AddComponent<TeleportationArea>().interactionLayers = InteractionLayerMask.GetMask("Teleport");
        }

        private async Task SetupPostProcessingCategory(PostProcessingCategory category)
            => await category.Setup(TypeEnvironment.POST_PROCESSING, _environment.EnvironmentData.PostProcessingSettings);

        private async Task SetupFogsCategory(FogsCategory category)
            => await category.Setup(TypeEnvironment.FOG, _environment.EnvironmentData.FogSettings);

        /// <summary>
        /// Rebuilds the light and post-processing contributions from scratch. Unregistering first
        /// keeps repeated calls, such as each weather change, from stacking contributions on top of
        /// each other.
        /// </summary>
        private void ResolveEnvironmentFactors()
        {
            _globalSettingsManager.UnRegisterAllLightContributions();
            _globalSettingsManager.UnRegisterAllPostProcessingContributions();

            if (_factorResolutionProfile == null)
            {
                _factorResolutionProfile =
                    EnvironmentFactorResolutionProfile.LoadOrCreateDefault();
            }

            if (_activeWeatherSettings != null)
            {
                // This range check only logs a warning. Any limiting of the value is left to the
                // resolver.
                if (_activeWeatherSettings.Intensity < 0f ||
                    _activeWeatherSettings.Intensity > 1f)
                {
                    Debug.LogWarning(
                        "[EnvironmentFactorResolution] "
                        + "WeatherSettings.Intensity is expected in range 0..1. "
                        + $"Received [{_activeWeatherSettings.Intensity}] and clamped it before resolving.");
                }
            }

            // The result combines the environment's own light settings, the active weather (which
            // may be null), the manager's current light settings and the factor profile.
            var resolvedLightSettings =
                EnvironmentSettingsResolver.ResolveLight(
                    _environment.EnvironmentData?.LightSettings,
                    _activeWeatherSettings,
                    _globalSettingsManager.GetLightSettings(),
                    _factorResolutionProfile);

            var resolvedPostProcessingSettings =
                EnvironmentSettingsResolver.ResolvePostProcessing(
                    _environment.EnvironmentData?.PostProcessingSettings,
                    _activeWeatherSettings,
                    _globalSettingsManager.GetPostProcessingSettings(),
                    _factorResolutionProfile);

            _globalSettingsManager.UpdateLightSetting(resolvedLightSettings);
            _globalSettingsManager.UpdatePostProcessingSetting(resolvedPostProcessingSettings);
            // Time settings are pushed again only when a TIME category exists and its data has a
            // positive DayLength.
            if (HasConfiguredTimeCategory())
            {
                _globalSettingsManager.UpdateTimeSettings(
                    _globalSettingsManager.GetTimeSettings());
            }

            // The resolved objects are destroyed as soon as they have been passed on, so
            // UpdateLightSetting and UpdatePostProcessingSetting must not depend on keeping these
            // instances.
            UnityEngine.Object.Destroy(resolvedLightSettings);
            UnityEngine.Object.Destroy(
                resolvedPostProcessingSettings);
        }

        private bool HasConfiguredTimeCategory()
        {
            var timeSettingsData = _environment?.EnvironmentData?.TimeSettings;
            // Example: TimeSettings with DayLength 0 gives false even when a TIME category has
            // been created.
            return timeSettingsData != null
                && timeSettingsData.DayLength > 0f
                && _environment.Categories.TryGetValue(TypeEnvironment.TIME, out var timeCategory)
                && timeCategory != null;
        }

        private void ClearEnvironmentFactors()
        {
            // ShutdownAsync nulls the manager after calling this, so the guard makes any later
            // call return early.
            if (_globalSettingsManager == null)
            {
                return;
            }

            _globalSettingsManager.UnRegisterAllLightContributions();
            _globalSettingsManager.UnRegisterAllPostProcessingContributions();
            _activeWeatherSettings = null;
        }

        public EnvironmentController(IEnvironment environment, GlobalSettingsManager globalSettingsManager, SoundsManager soundsManager)
        {
            _soundsManager = soundsManager;
            _environment = environment;
            _globalSettingsManager = globalSettingsManager;
        }

        /// <summary>
        /// Throws after ShutdownAsync, because _environment is set to null there. The same holds
        /// for CheckDefault and GetAddressableKey.
        /// </summary>
        public Dictionary<TypeEnvironment, IEnvironmentCategory> GetEnvironmentCategories()
        {
            return _environment.Categories;
        }

        public bool CheckDefault()
        {
            return _environment.EnvironmentData.IsDefault;
        }

        public string GetAddressableKey()
        {
            return _environment.EnvironmentData.Scene.key;
        }

        /// <summary>
        /// The order matters. Categories and factors come first, then the stage-light layout, then
        /// enabling. onComplete is invoked from inside the enable callback, so it runs before the
        /// final "InitializeDone" log.
        /// </summary>
        public async Task InitializeAsync(EnvironmentManager environmentManager, Transform parent, Action onComplete = null)
        {
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "InitializeStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} parent={(parent != null ? parent.name : "<null>")}");
            _environmentManager = environmentManager;
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "GenerateCategoriesStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
            await GenerateEnvironmentCategories(parent);
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "GenerateCategoriesDone",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "SetupStageLightSystemStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
            await SetupStageLightSystemRuntimeAsync(parent);
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "SetupStageLightSystemDone",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "EnableCategoriesStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");
            await EnableAllCategoriesAsync(() =>
            {
                onComplete?.Invoke();
                SceneTransitionFlowLogger.Log(
                    nameof(EnvironmentController),
                    "InitializeCompleteCallback",
                    $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
            });
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "InitializeDone",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");
        }

        /// <summary>
        /// Tears down in a fixed order: stage-light objects, then disabling categories (which also
        /// removes the audio listeners), clearing factors, stopping background music, and
        /// destroying category objects. After the references are nulled, most other methods on this
        /// instance can no longer be used.
        /// </summary>
        public async Task ShutdownAsync(Action onComplete = null)
        {
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "ShutdownStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");

            // Passing true destroys every stage-light runtime object and clears the runtime
            // parent, so no timeline can be applied during or after shutdown.
            CleanupStageLightSystemRuntime(true, "EnvironmentController shutdown");
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "CleanupStageLightSystemDone",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"}");

            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "DisableCategoriesStart",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");
            await DisableAllCategoriesAsync();
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "DisableCategoriesDone",
                $"environment={_environment?.EnvironmentData?.Id ?? "<null>"} categories={_environment?.Categories?.Count ?? 0}");

            ClearEnvironmentFactors();

            if (_soundsManager != null)
            {
                // Background music is stopped and its data cleared only when the environment
                // configured background sound, matching the condition under which it was started.
                if (_environment?.EnvironmentData?.BgSoundSettings != null)
                {
                    _soundsManager.StopAudioSource(AudioMixerType.SOUND_BGM);
                    _soundsManager.ClearData(AudioMixerType.SOUND_BGM);
                }
            }

            if (_environment?.Categories != null)
            {
                foreach (var category in _environment.Categories.Values)
                {
                    // Only categories that are Components own a GameObject. Their whole object is
                    // destroyed, which in play mode happens at the end of the frame.
                    if (category is Component component && component.gameObject != null)
                    {
                        UnityEngine.Object.Destroy(component.gameObject);
                    }
                }

                _environment.Categories.Clear();
            }

            LightGroupFactory.Instance.Cleanup();

            _environment = null;
            _environmentManager = null;
            _soundsManager = null;
            _globalSettingsManager = null;

            onComplete?.Invoke();
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentController),
                "ShutdownDone");
        }

        /// <summary>
        /// Saves the current time once when music starts and forces the music value. It restores
        /// the saved time when music stops. Example: CurrentTime 17.5 and play saves 17.5 and
        /// writes 10. A second play keeps 17.5 saved. Stop writes 17.5 back and clears the flag,
        /// and a further stop does nothing.
        /// </summary>
        public void SetMusicPlaybackState(bool isPlaying)
        {
            if (_globalSettingsManager == null)
            {
                return;
            }

            var timeSettings = _globalSettingsManager.GetTimeSettings();
            if (timeSettings == null)
            {
                return;
            }

            if (isPlaying)
            {
                if (!_hasPreMusicCurrentTime)
                {
                    _preMusicCurrentTime = timeSettings.CurrentTime;
                    _hasPreMusicCurrentTime = true;
                }

                timeSettings.CurrentTime = MusicPlayingEnvironmentTime;
                return;
            }

            if (!_hasPreMusicCurrentTime)
            {
                return;
            }

            var restoredTime = _preMusicCurrentTime;
            _hasPreMusicCurrentTime = false;
            _preMusicCurrentTime = 0f;
            timeSettings.CurrentTime = restoredTime;
        }

        /// <summary>
        /// The audio source is created even when no resource is set. Playback starts only after the
        /// resource download completes, with 0 as the last argument to OnPlaySound.
        /// </summary>
        private async void GenerateSoundBackground(AudioMixerType audioMixerType, Transform parent)
        {
            _soundsManager.SetupAudioSource(audioMixerType, parent);

            if (_environment.EnvironmentData.BgSoundSettings != null
                && _environment.EnvironmentData.BgSoundSettings.Resource != null)
            {
                await _soundsManager.DownloadSoundBg(_environment.EnvironmentData.BgSoundSettings.Resource);
                _soundsManager.OnPlaySound(audioMixerType, _environment.EnvironmentData.BgSoundSettings, 0);
            }
        }

        /// <summary>
        /// Does all its work synchronously and always returns a completed task. It stores the
        /// parent, then either cleans everything up (no data, no layout, or a failed build) or
        /// builds the layout on a builder object that stays inactive until the build succeeds. Any
        /// full cleanup here clears the parent again, so later timeline requests are rejected.
        /// </summary>
        private Task SetupStageLightSystemRuntimeAsync(Transform parent)
        {
            _stageLightRuntimeParent = parent;

            var environmentData = _environment?.EnvironmentData;
            var runtimeData = environmentData?.stageLightSystemRuntimeData;
            var environmentId = environmentData?.Id ?? "<null>";

            if (environmentData == null || !StageLightSystemRuntimeData.HasAnyData(runtimeData))
            {
                LogHelper.LogWarning($"{StageLightLogPrefix} No STAGE_LIGHT_SYSTEM data. environment={environmentId}");
                CleanupStageLightSystemRuntime(true, "Environment has no STAGE_LIGHT_SYSTEM data");
                return Task.CompletedTask;
            }

            LogHelper.LogWarning($"{StageLightLogPrefix} Detected STAGE_LIGHT_SYSTEM data. environment={environmentId}");

            // layoutSource may be filled even when no layout JSON is found, and it is then logged
            // as the reference that failed.
            if (!runtimeData.TryGetLayoutJson(out var layoutJson, out var layoutSource))
            {
                var layoutRef = string.IsNullOrWhiteSpace(layoutSource) ? "<missing>" : layoutSource;
                LogHelper.LogWarning($"{StageLightLogPrefix} Missing stage light layout. environment={environmentId} layoutRef={layoutRef}");
                CleanupStageLightSystemRuntime(true, "Missing stage light layout");
                return Task.CompletedTask;
            }

            // With false, one earlier builder object is cleaned and kept inactive for reuse and
            // any other is destroyed, so the lookup below finds the kept one.
            CleanupStageLightBuilderRuntime(false, "Rebuild layout before applying runtime data");
            Debug.LogWarning(
                $"{StageLightDiagPrefix} Controller.SetupRuntime environment={environmentId} " +
                $"layoutSource={layoutSource ?? "<null>"} " +
                $"layoutLen={layoutJson?.Length ?? 0} " +
                $"parent={parent?.name ?? "<null>"}");

            var builderRuntimeObject = GetOrCreateStageLightRuntimeObject(
                StageLightBuilderObjectName,
                parent);

            // Kept inactive during the build so the component does not run on a half-built layout.
            builderRuntimeObject.SetActive(false);
            _stageLightBuilderRuntimeObject = builderRuntimeObject;
            _stageLightBuilderRuntime = GetOrAddComponent<BuilderGroupLightRuntime.Authoring>(builderRuntimeObject);
            // Lights are not all switched on after the build, so what they show is left to the
            // timeline.
            _stageLightBuilderRuntime.IsActiveAllLightAfterBuilder = false;

            bool buildSuccess;
            try
            {
                buildSuccess = _stageLightBuilderRuntime.BuildRuntimeLayout(layoutJson, layoutSource);
            }
            catch (Exception ex)
            {
                buildSuccess = false;
                LogHelper.LogError(
                    $"{StageLightLogPrefix} Build layout failed. environment={environmentId} source={layoutSource} error={ex}");
            }

            if (!buildSuccess)
            {
                CleanupStageLightSystemRuntime(true, "Runtime layout build failed");
                return Task.CompletedTask;
            }

            // Builder phải activate trước timeline.
            builderRuntimeObject.SetActive(true);

            Debug.LogWarning(
                $"{StageLightDiagPrefix} Controller.BuildLayoutSuccess environment={environmentId} source={layoutSource} " +
                $"builderActive={builderRuntimeObject.activeInHierarchy} " +
                $"builderNull={_stageLightBuilderRuntime == null} builderInnerNull={_stageLightBuilderRuntime?.builder == null}");

            LogHelper.LogWarning(
                $"{StageLightLogPrefix} Build layout success. environment={environmentId} source={layoutSource}");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks and normalizes the input before applying it. A blank sourceId becomes
        /// "ui_timeline", any other is trimmed, and a negative start is raised to 0 (for example
        /// -2.5 becomes 0). Returns false for empty JSON or when the builder is not ready.
        /// </summary>
        public bool SetStageLightTimeline(
            string timelineJson,
            float startTimeSec,
            string sourceId = null)
        {
            if (string.IsNullOrWhiteSpace(timelineJson))
            {
                LogHelper.LogWarning($"{StageLightLogPrefix} SetTimeline rejected: empty timeline json.");
                return false;
            }

            var timelineSourceId = string.IsNullOrWhiteSpace(sourceId) ? "ui_timeline" : sourceId.Trim();
            var safeStartTimeSec = Mathf.Max(0f, startTimeSec);

            if (!CanApplyStageLightTimelineNow())
            {
                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} SetTimeline rejected: runtime builder not ready. " +
                    $"source={timelineSourceId} startTime={safeStartTimeSec:F3}");
                return false;
            }

            return ApplyStageLightTimelineRuntime(timelineJson, timelineSourceId, safeStartTimeSec, "<ui>", "SetTimeline");
        }

        /// <summary>
        /// Same checks and normalization as the JSON overload, but hands over an already prepared
        /// timeline. Only a null timeline and a builder that is not ready are rejected.
        /// </summary>
        public bool SetStageLightTimeline(
            StageLightPreparedTimeline preparedTimeline,
            float startTimeSec,
            string sourceId = null)
        {
            if (preparedTimeline == null)
            {
                LogHelper.LogWarning($"{StageLightLogPrefix} SetTimeline rejected: missing prepared timeline.");
                return false;
            }

            var timelineSourceId = string.IsNullOrWhiteSpace(sourceId) ? "ui_timeline" : sourceId.Trim();
            var safeStartTimeSec = Mathf.Max(0f, startTimeSec);

            Debug.LogWarning(
                $"{StageLightDiagPrefix} Controller.SetPreparedTimeline environment={_environment?.EnvironmentData?.Id ?? "<null>"} " +
                $"source={timelineSourceId} startTime={safeStartTimeSec:F3} " +
                $"cues={preparedTimeline.Cues.Count} shaderCues={preparedTimeline.ShaderCues.Count} " +
                $"canApply={CanApplyStageLightTimelineNow()} " +
                $"runtimeParent={_stageLightRuntimeParent?.name ?? "<null>"} " +
                $"builderObj={_stageLightBuilderRuntimeObject?.name ?? "<null>"} " +
                $"builderObjActive={_stageLightBuilderRuntimeObject?.activeInHierarchy.ToString() ?? "<null>"} " +
                $"builderNull={_stageLightBuilderRuntime == null} " +
                $"builderInnerNull={_stageLightBuilderRuntime?.builder == null}");

            if (!CanApplyStageLightTimelineNow())
            {
                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} SetTimeline rejected: runtime builder not ready. " +
                    $"source={timelineSourceId} startTime={safeStartTimeSec:F3}");
                return false;
            }

            return ApplyPreparedStageLightTimelineRuntime(
                preparedTimeline,
                timelineSourceId,
                safeStartTimeSec,
                "<prepared>",
                "SetTimeline");
        }

        /// <summary>
        /// Same result as SetStageLightTimeline with JSON, under a shorter name.
        /// </summary>
        public bool SetTimeline(
            string timelineJson,
            float startTimeSec,
            string sourceId = null)
        {
            return SetStageLightTimeline(timelineJson, startTimeSec, sourceId);
        }

        /// <summary>
        /// Stops playback only. The timeline object stays active and is not cleaned up, and the
        /// call does nothing when no timeline runtime exists.
        /// </summary>
        public void StopStageLightTimeline()
        {
            if (_stageLightTimelineRuntime == null || _stageLightTimelineRuntime.timelineAuthoring == null)
            {
                return;
            }

            _stageLightTimelineRuntime.timelineAuthoring.StopTimelinePlayback();
            LogHelper.LogWarning($"{StageLightLogPrefix} StopTimeline.");
        }

        /// <summary>
        /// All five must hold. A builder whose inner builder is null counts as not ready, which is
        /// the state after a failed or missing layout build.
        /// </summary>
        private bool CanApplyStageLightTimelineNow()
        {
            return _stageLightRuntimeParent != null
                && _stageLightBuilderRuntimeObject != null
                && _stageLightBuilderRuntimeObject.activeInHierarchy
                && _stageLightBuilderRuntime != null
                && _stageLightBuilderRuntime.builder != null;
        }

        /// <summary>
        /// Reuses the tracked timeline object when both it and its component exist. Otherwise it
        /// needs the runtime parent to find or create the object under it, and it returns false
        /// without one.
        /// </summary>
        private bool EnsureStageLightTimelineRuntimeReady()
        {
            if (_stageLightTimelineRuntimeObject != null && _stageLightTimelineRuntime != null)
            {
                Debug.LogWarning(
                    $"{StageLightDiagPrefix} Controller.EnsureTimelineRuntime reuse " +
                    $"object={_stageLightTimelineRuntimeObject.name} " +
                    $"active={_stageLightTimelineRuntimeObject.activeInHierarchy}");
                return true;
            }

            if (_stageLightRuntimeParent == null)
            {
                Debug.LogWarning(
                    $"{StageLightDiagPrefix} Controller.EnsureTimelineRuntime failed_no_parent");
                return false;
            }

            var timelineRuntimeObject = GetOrCreateStageLightRuntimeObject(
                StageLightTimelineObjectName,
                _stageLightRuntimeParent);

            // The object is deactivated before the component is found or added, so the component's
            // OnEnable does not run until a timeline has started.
            timelineRuntimeObject.SetActive(false);
            _stageLightTimelineRuntimeObject = timelineRuntimeObject;
            _stageLightTimelineRuntime = GetOrAddComponent<StageLightTimelineAuthoringRuntime>(timelineRuntimeObject);

            Debug.LogWarning(
                $"{StageLightDiagPrefix} Controller.EnsureTimelineRuntime ready " +
                $"object={timelineRuntimeObject.name} instance={timelineRuntimeObject.GetInstanceID()} " +
                $"runtimeNull={_stageLightTimelineRuntime == null} parent={_stageLightRuntimeParent?.name ?? "<null>"}");

            return _stageLightTimelineRuntime != null;
        }

        /// <summary>
        /// A timeline that fails to start leaves the timeline object inactive.
        /// LightBeamConfigSettings is passed as null when no EnvironmentManager is set.
        /// </summary>
        private bool ApplyStageLightTimelineRuntime(
            string timelineJson,
            string timelineSourceId,
            float startTimeSec,
            string sourcePath,
            string logContext)
        {
            var environmentId = _environment?.EnvironmentData?.Id ?? "<null>";

            if (!EnsureStageLightTimelineRuntimeReady())
            {
                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} {logContext} timeline failed: runtime object not ready. environment={environmentId} source={timelineSourceId}");
                return false;
            }

            bool startSuccess;
            try
            {
                startSuccess = _stageLightTimelineRuntime.StartRuntimeTimeline(
                    timelineJson,
                    timelineSourceId,
                    _environmentManager?.LightBeamConfigSettings,
                    environmentId,
                    Mathf.Max(0f, startTimeSec));
            }
            catch (Exception ex)
            {
                startSuccess = false;
                LogHelper.LogError(
                    $"{StageLightLogPrefix} {logContext} timeline failed. environment={environmentId} source={timelineSourceId} error={ex}");
            }

            if (!startSuccess)
            {
                return false;
            }

            // The object is activated only after a successful start, after the builder, which
            // setup already activated.
            _stageLightTimelineRuntimeObject.SetActive(true);

            LogHelper.LogWarning(
                $"{StageLightLogPrefix} Timeline start success. context={logContext} environment={environmentId} source={timelineSourceId} " +
                $"startTime={Mathf.Max(0f, startTimeSec):F3} path={sourcePath ?? "<runtime-data>"}");
            return true;
        }

        /// <summary>
        /// Follows the same steps as ApplyStageLightTimelineRuntime with a prepared timeline, and
        /// also logs the cue counts and hash the runtime recorded for the timeline it started.
        /// </summary>
        private bool ApplyPreparedStageLightTimelineRuntime(
            StageLightPreparedTimeline preparedTimeline,
            string timelineSourceId,
            float startTimeSec,
            string sourcePath,
            string logContext)
        {
            var environmentId = _environment?.EnvironmentData?.Id ?? "<null>";

            if (!EnsureStageLightTimelineRuntimeReady())
            {
                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} {logContext} timeline failed: runtime object not ready. environment={environmentId} source={timelineSourceId}");
                return false;
            }

            bool startSuccess;
            try
            {
                Debug.LogWarning(
                    $"{StageLightDiagPrefix} Controller.ApplyPrepared.StartRuntimeTimeline " +
                    $"environment={environmentId} source={timelineSourceId} startTime={Mathf.Max(0f, startTimeSec):F3} " +
                    $"cues={preparedTimeline.Cues.Count} shaderCues={preparedTimeline.ShaderCues.Count}");
                startSuccess = _stageLightTimelineRuntime.StartRuntimeTimeline(
                    preparedTimeline,
                    timelineSourceId,
                    _environmentManager?.LightBeamConfigSettings,
                    environmentId,
                    Mathf.Max(0f, startTimeSec));
            }
            catch (Exception ex)
            {
                startSuccess = false;
                LogHelper.LogError(
                    $"{StageLightLogPrefix} {logContext} timeline failed. environment={environmentId} source={timelineSourceId} error={ex}");
            }

            if (!startSuccess)
            {
                Debug.LogWarning(
                    $"{StageLightDiagPrefix} Controller.ApplyPrepared failed_start_false environment={environmentId} " +
                    $"source={timelineSourceId}");
                return false;
            }

            _stageLightTimelineRuntimeObject.SetActive(true);

            Debug.LogWarning(
                $"{StageLightDiagPrefix} Controller.ApplyPrepared success environment={environmentId} source={timelineSourceId} " +
                $"timelineObjectActive={_stageLightTimelineRuntimeObject.activeInHierarchy} " +
                $"lastCues={_stageLightTimelineRuntime.LastCueCount} " +
                $"lastShaderCues={_stageLightTimelineRuntime.LastShaderCueCount} " +
                $"lastHash={_stageLightTimelineRuntime.LastTimelineHash}");

            LogHelper.LogWarning(
                $"{StageLightLogPrefix} Timeline start success. context={logContext} environment={environmentId} source={timelineSourceId} " +
                $"startTime={Mathf.Max(0f, startTimeSec):F3} path={sourcePath ?? "<runtime-data>"}");
            return true;
        }

        /// <summary>
        /// Builder objects are cleaned before timeline objects. When objects are destroyed, the
        /// parent is also cleared, so nothing can be applied until the next setup.
        /// </summary>
        private void CleanupStageLightSystemRuntime(bool destroyObjects, string reason)
        {
            LogHelper.LogWarning(
                $"{StageLightLogPrefix} Cleanup runtime. destroyObjects={destroyObjects} reason={reason}");

            CleanupStageLightBuilderRuntime(destroyObjects, reason);
            CleanupStageLightTimelineRuntime(destroyObjects, reason);

            if (destroyObjects)
            {
                _stageLightRuntimeParent = null;
            }
        }

        /// <summary>
        /// Collects every builder-named object under the current parent, plus the tracked one even
        /// if it now sits elsewhere. The object kept by CleanupRuntimeObjects becomes the tracked
        /// one, and the component reference is dropped only when none is kept.
        /// </summary>
        private void CleanupStageLightBuilderRuntime(bool destroyObjects, string reason)
        {
            var runtimeObjects = FindStageLightRuntimeObjects(StageLightBuilderObjectName, _stageLightRuntimeParent);
            if (_stageLightBuilderRuntimeObject != null && !runtimeObjects.Contains(_stageLightBuilderRuntimeObject))
            {
                runtimeObjects.Add(_stageLightBuilderRuntimeObject);
            }

            CleanupRuntimeObjects(
                runtimeObjects,
                destroyObjects,
                reason,
                CleanupBuilderRuntimeObject,
                out _stageLightBuilderRuntimeObject);

            if (_stageLightBuilderRuntimeObject == null)
            {
                _stageLightBuilderRuntime = null;
            }
        }

        private void CleanupStageLightTimelineRuntime(bool destroyObjects, string reason)
        {
            var runtimeObjects =
                FindStageLightRuntimeObjects(StageLightTimelineObjectName, _stageLightRuntimeParent);
            if (_stageLightTimelineRuntimeObject != null && !runtimeObjects.Contains(_stageLightTimelineRuntimeObject))
            {
                runtimeObjects.Add(_stageLightTimelineRuntimeObject);
            }

            CleanupRuntimeObjects(
                runtimeObjects,
                destroyObjects,
                reason,
                CleanupTimelineRuntimeObject,
                out _stageLightTimelineRuntimeObject);

            if (_stageLightTimelineRuntimeObject == null)
            {
                _stageLightTimelineRuntime = null;
            }
        }

        /// <summary>
        /// Every non-null object is cleaned first. With destroyObjects true, all are destroyed and
        /// nothing is kept. With false, the first non-null object is kept inactive and every later
        /// one destroyed. Example: [A, null, B] with false keeps A inactive and destroys B.
        /// </summary>
        private void CleanupRuntimeObjects(
            List<GameObject> runtimeObjects,
            bool destroyObjects,
            string reason,
            Action<GameObject> cleanupObject,
            out GameObject retainedObject)
        {
            retainedObject = null;

            for (var i = 0; i < runtimeObjects.Count; i++)
            {
                var runtimeObject = runtimeObjects[i];
                if (runtimeObject == null)
                {
                    continue;
                }

                cleanupObject(runtimeObject);

                var shouldDestroyObject = destroyObjects || retainedObject != null;
                if (shouldDestroyObject)
                {
                    LogHelper.LogWarning(
                        $"{StageLightLogPrefix} Destroy runtime object '{runtimeObject.name}'. reason={reason}");
                    DestroyStageLightUnityObject(runtimeObject);
                    continue;
                }

                retainedObject = runtimeObject;
                runtimeObject.SetActive(false);

                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} Reuse runtime object '{runtimeObject.name}'. reason={reason}");
            }
        }

        /// <summary>
        /// Runs cleanup on both the runtime and the legacy builder component when both are attached
        /// to the object.
        /// </summary>
        private void CleanupBuilderRuntimeObject(GameObject runtimeObject)
        {
            var runtimeAuthoring = runtimeObject.GetComponent<BuilderGroupLightRuntime.Authoring>();
            if (runtimeAuthoring != null)
            {
                runtimeAuthoring.CleanupRuntime();
            }

            var legacyAuthoring = runtimeObject.GetComponent<BuilderGroupLightAuthoring>();
            if (legacyAuthoring != null)
            {
                legacyAuthoring.CleanupRuntime();
            }
        }

        /// <summary>
        /// Unlike the builder cleanup, the legacy timeline component is cleaned only when no
        /// runtime timeline component is attached.
        /// </summary>
        private void CleanupTimelineRuntimeObject(GameObject runtimeObject)
        {
            var runtimeAuthoring = runtimeObject.GetComponent<StageLightTimelineAuthoringRuntime>();
            if (runtimeAuthoring != null)
            {
                runtimeAuthoring.CleanupRuntime();
                return;
            }

            var legacyAuthoring = runtimeObject.GetComponent<StageLightTimelineAuthoring>();
            if (legacyAuthoring != null)
            {
                legacyAuthoring.CleanupRuntime();
            }
        }

        /// <summary>
        /// The first match is reused and any further matches are destroyed. A new object is created
        /// when there is none. With a null parent, nothing can match, so a new object is always
        /// created and left at the scene root.
        /// </summary>
        private GameObject GetOrCreateStageLightRuntimeObject(string objectName, Transform parent)
        {
            var matchingObjects = FindStageLightRuntimeObjects(objectName, parent);
            GameObject runtimeObject = matchingObjects.Count > 0 ? matchingObjects[0] : null;

            for (var i = 1; i < matchingObjects.Count; i++)
            {
                var duplicateObject = matchingObjects[i];
                if (duplicateObject == null)
                {
                    continue;
                }

                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} Destroy duplicate runtime object '{duplicateObject.name}'.");
                DestroyStageLightUnityObject(duplicateObject);
            }

            if (runtimeObject == null)
            {
                runtimeObject = new GameObject(objectName);
                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} Create runtime object '{objectName}'. " +
                    $"instance={runtimeObject.GetInstanceID()} parent={parent?.name ?? "<null>"}");
            }
            else
            {
                LogHelper.LogWarning(
                    $"{StageLightLogPrefix} Reuse runtime object '{objectName}'. " +
                    $"instance={runtimeObject.GetInstanceID()} oldParent={runtimeObject.transform.parent?.name ?? "<null>"} " +
                    $"newParent={parent?.name ?? "<null>"}");
            }

            if (parent != null && runtimeObject.transform.parent != parent)
            {
                // Reparenting keeps the local transform and happens only when the parent actually
                // changes.
                runtimeObject.transform.SetParent(parent, false);
            }

            return runtimeObject;
        }

        /// <summary>
        /// Searches the whole subtree, inactive objects included, for exact ordinal name matches,
        /// and skips the parent itself. The result follows the traversal order of
        /// GetComponentsInChildren, which decides which match GetOrCreateStageLightRuntimeObject
        /// reuses.
        /// </summary>
        private List<GameObject> FindStageLightRuntimeObjects(string objectName, Transform ownerParent)
        {
            var result = new List<GameObject>();
            if (ownerParent == null)
            {
                return result;
            }

            var childTransforms = ownerParent.GetComponentsInChildren<Transform>(true);
            for (var i = 0; i < childTransforms.Length; i++)
            {
                var childTransform = childTransforms[i];
                if (childTransform == null || childTransform.gameObject == null || childTransform == ownerParent)
                {
                    continue;
                }

                if (!string.Equals(childTransform.name, objectName, StringComparison.Ordinal))
                {
                    continue;
                }

                result.Add(childTransform.gameObject);
            }

            return result;
        }

        private static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            // The comparison uses Unity's overloaded null check, so a destroyed component is
            // treated as missing and a new one is added.
            return component != null ? component : gameObject.AddComponent<T>();
        }

        private static void DestroyStageLightUnityObject(UnityEngine.Object target)
        {
            if (target == null)
            {
                return;
            }

            // In play mode Destroy is deferred to the end of the frame, so a destroyed object can
            // still be found by name during the same frame. Outside play mode only
            // DestroyImmediate is allowed.
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(target);
                return;
            }

            UnityEngine.Object.DestroyImmediate(target);
        }
    }
}
