/*
 * Base component for one category of an environment, with helpers that concrete categories call
 * during setup and a shared enable and disable path. Setup records the category type and then runs
 * the SetupCategoryAsync hook, which subclasses override to call the generic-data,
 * scriptable-object, sound or render-controller helpers. Every helper checks its inputs, catches
 * exceptions and logs them with the category type instead of rethrowing. EnableAsync and
 * DisableAsync guard the overridable hooks with the isEnabled and isShuttingDown flags, and by
 * default the hooks show or hide every object in _objs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Core.Log;
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Datas;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    public abstract class EnvironmentCategory : MonoBehaviour, IEnvironmentCategory
    {
        /// <summary>
        /// Keyed by string; the default enable and disable hooks switch every non-null value on or
        /// off.
        /// </summary>
        protected Dictionary<string, GameObject> _objs = new();
        protected TypeEnvironment typeEnvironment;

        public TypeEnvironment TypeEnvironment => typeEnvironment;
        public Dictionary<string, GameObject> Objs => _objs;

        /// <summary>
        /// Set only after EnableCategoryAsync finishes without throwing.
        /// </summary>
        private bool isEnabled = false;
        /// <summary>
        /// Raised for the duration of DisableCategoryAsync so that EnableAsync calls made meanwhile
        /// are skipped.
        /// </summary>
        private bool isShuttingDown = false;

        public virtual async Task Setup(TypeEnvironment type, object data = null)
        {
            // Stored before the hook runs, so log lines written inside SetupCategoryAsync already
            // carry the type.
            typeEnvironment = type;
            await SetupCategoryAsync(data);
        }

        protected virtual async Task SetupCategoryAsync(object data)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Xử lý setup chung cho các loại Setting Data khác nhau
        /// </summary>
        protected async Task SetupWithGenericData<TData>(TData data, Func<TData, Task> setupAction)
            where TData : class
        {
            // Null data logs a warning and returns without calling setupAction.
            if (data == null)
            {
                LogHelper.LogWarning($"[{typeEnvironment}] Setup data is null.");
                return;
            }

            // An exception from setupAction is logged by its message only; the returned task still
            // completes normally.
            try
            {
                await setupAction(data);
            }
            catch (Exception e)
            {
                LogHelper.LogError($"[{typeEnvironment}] Error in generic setup: {e.Message}");
            }
        }

        /// <summary>
        /// Template method để setup environment category với scriptable object và mapping
        /// </summary>
        protected async Task SetupWithScriptableObject<TData, TScriptable>(
            TData data,
            Func<TScriptable> createScriptable,
            Action<TScriptable> updateGlobalSettings)
            where TData : class
            where TScriptable : ScriptableObject
        {
            // Runs create, copy, update-global-settings and additional setup in that order; a null
            // scriptable or any exception stops the remaining steps.
            if (data == null)
            {
                LogHelper.LogWarning($"[{typeEnvironment}] Setup data is null.");
                return;
            }

            try
            {
                var scriptable = createScriptable();
                if (scriptable == null)
                {
                    LogHelper.LogError($"[{typeEnvironment}] Failed to create scriptable object.");
                    return;
                }

                // Auto-map properties từ data sang scriptable
                CopyDataToScriptable(data, scriptable);

                // Update global settings
                updateGlobalSettings(scriptable);

                // Perform additional setup if needed
                await PerformAdditionalSetupAsync(data, scriptable);
            }
            catch (Exception e)
            {
                LogHelper.LogError($"[{typeEnvironment}] Error in SetupWithScriptableObject: {e.Message}");
            }
        }

        /// <summary>
        /// Copy properties từ Data sang ScriptableObject tự động
        /// </summary>
        protected virtual void CopyDataToScriptable<TData, TScriptable>(TData data, TScriptable scriptable)
            where TData : class
            where TScriptable : ScriptableObject
        {
            // Uses the runtime types rather than TData and TScriptable, so properties declared on
            // derived classes are also copied.
            var dataType = data.GetType();
            var scriptableType = scriptable.GetType();

            // Copies public properties only, matched by exact name; fields are not copied, and a
            // data property with no writable counterpart of that name is skipped.
            var dataFields = dataType.GetProperties();
            foreach (var dataField in dataFields)
            {
                var scriptableField = scriptableType.GetProperty(dataField.Name);
                if (scriptableField != null && scriptableField.CanWrite && dataField.CanRead)
                {
                    try
                    {
                        // A value the target property cannot take makes SetValue throw; the empty
                        // catch skips that one property and the loop continues with the rest.
                        scriptableField.SetValue(scriptable, dataField.GetValue(data));
                    }
                    catch
                    {
                        // Skip if property type mismatch
                    }
                }
            }
        }

        /// <summary>
        /// Virtual method cho additional setup tùy theo từng instance environment
        /// </summary>
        protected virtual async Task PerformAdditionalSetupAsync<TData, TScriptable>(TData data, TScriptable scriptable)
            where TData : class
            where TScriptable : ScriptableObject
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Setup sound chung cho các environment category
        /// </summary>
        protected async Task SetupSoundAsync(SoundsManager soundsManager,
            AudioMixerType mixerType,
            Transform parent,
            object soundSettingsObj,
            int priority = 1)
        {
            // A missing manager or settings object skips sound setup with a warning rather than an
            // error.
            if (soundsManager == null || soundSettingsObj == null)
            {
                LogHelper.LogWarning($"[{typeEnvironment}] Sound setup skipped - missing dependencies.");
                return;
            }

            try
            {
                // Chuẩn hóa để lấy thông tin sound
                BgSoundSettings soundSettings;

                // Two shapes are accepted: BgSoundSettings is used as is, and
                // Shared.Datas.AudioSettings is converted field by field, with IsLooping becoming
                // Loop.
                if (soundSettingsObj is BgSoundSettings setting)
                {
                    soundSettings = setting;
                }
                else if (soundSettingsObj is Elrenex.Shared.Datas.AudioSettings audioSettings)
                {
                    // Convert AudioSettings to BgSoundSettings
                    soundSettings = new BgSoundSettings
                    {
                        Resource = audioSettings.Resource,
                        Volume = audioSettings.Volume,
                        Loop = audioSettings.IsLooping,
                        PitchVariation = audioSettings.PitchVariation
                    };
                }
                else
                {
                    // Any other settings type ends setup here without touching the sounds manager.
                    LogHelper.LogWarning($"[{typeEnvironment}] Unsupported sound settings type.");
                    return;
                }

                // Checked after conversion so both input shapes share this check.
                if (soundSettings.Resource == null)
                {
                    LogHelper.LogWarning($"[{typeEnvironment}] Sound resource is null.");
                    return;
                }

                // Setup audio source
                soundsManager.SetupAudioSource(mixerType, parent);

                // Download
                await soundsManager.DownloadSoundBg(soundSettings.Resource);
                // Playback starts only after the download has been awaited; priority defaults to
                // 1.
                soundsManager.OnPlaySound(mixerType, soundSettings, priority);

                LogHelper.Log($"[{typeEnvironment}] Sound setup completed.");
            }
            catch (Exception e)
            {
                LogHelper.LogError($"[{typeEnvironment}] Error setting up sound: {e.Message}");
            }
        }

        /// <summary>
        /// Register render controller nếu có
        /// </summary>
        protected void RegisterRenderController(object controller)
        {
            // Looks up a public method named RegisterCallback and invokes it with no arguments; a
            // null controller or one without that method is passed over silently.
            if (controller != null)
            {
                var registerMethod = controller.GetType().GetMethod("RegisterCallback");
                if (registerMethod != null)
                {
                    registerMethod.Invoke(controller, null);
                    LogHelper.Log($"[{typeEnvironment}] Render controller registered.");
                }
            }
        }

        /// <summary>
        /// Unregister render controller nếu có
        /// </summary>
        protected void UnregisterRenderController(object controller)
        {
            if (controller != null)
            {
                // Mirror of RegisterRenderController, using a method named UnRegisterCallback.
                var unregisterMethod = controller.GetType().GetMethod("UnRegisterCallback");
                if (unregisterMethod != null)
                {
                    unregisterMethod.Invoke(controller, null);
                    LogHelper.Log($"[{typeEnvironment}] Render controller unregistered.");
                }
            }
        }

        /// <summary>
        /// Enable category một cách thống nhất cho tất cả environment categories
        /// </summary>
        public virtual async Task EnableAsync(Action onComplete = null)
        {
            // While a disable is in progress, enable requests return at once but still invoke
            // onComplete so callers are not left waiting.
            if (isShuttingDown)
            {
                LogHelper.LogWarning($"[{typeEnvironment}] EnableAsync skipped: Category is shutting down.");
                onComplete?.Invoke();
                return;
            }

            // Repeated enables are no-ops apart from the callback.
            if (isEnabled)
            {
                // Already enabled
                onComplete?.Invoke();
                return;
            }

            try
            {
                // Replaced with an empty dictionary so the default hook can iterate it.
                if (_objs == null)
                {
                    LogHelper.LogError($"[{typeEnvironment}] _objs dictionary is null.");
                    _objs = new Dictionary<string, GameObject>();
                }

                await EnableCategoryAsync();
                // Left false when the hook throws, so a later EnableAsync call tries again.
                isEnabled = true;
            }
            catch (Exception e)
            {
                LogHelper.LogError($"[{typeEnvironment}] Error in EnableAsync: {e.Message}");
            }

            // Invoked both after success and after a logged error.
            onComplete?.Invoke();
        }

        /// <summary>
        /// Disable category một cách thống nhất cho tất cả environment categories
        /// </summary>
        public virtual async Task DisableAsync(Action onComplete = null)
        {
            // Proceeds when the category is enabled or a disable is already under way; a disabled,
            // idle category only gets the callback.
            if (!isEnabled && !isShuttingDown)
            {
                // Already disabled
                onComplete?.Invoke();
                return;
            }

            try
            {
                // Raised before the await so that EnableAsync calls arriving during
                // DisableCategoryAsync are skipped.
                isShuttingDown = true;
                await DisableCategoryAsync();
                isEnabled = false;
                isShuttingDown = false;
            }
            catch (Exception e)
            {
                LogHelper.LogError($"[{typeEnvironment}] Error in DisableAsync: {e.Message}");
            }

            // Invoked both after success and after a logged error.
            onComplete?.Invoke();
        }

        /// <summary>
        /// Virtual method để implement Enable logic cho từng category
        /// </summary>
        protected virtual async Task EnableCategoryAsync()
        {
            // Default implementation: enable all objects
            foreach (var obj in _objs.Values)
            {
                // Unity's null comparison is also true for destroyed objects, so entries destroyed
                // elsewhere are skipped.
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Virtual method để implement Disable logic cho từng category
        /// </summary>
        protected virtual async Task DisableCategoryAsync()
        {
            // Default implementation: disable all objects
            foreach (var obj in _objs.Values)
            {
                // Same check as in EnableCategoryAsync; destroyed entries are left in the
                // dictionary.
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }

            await Task.CompletedTask;
        }
    }
}
