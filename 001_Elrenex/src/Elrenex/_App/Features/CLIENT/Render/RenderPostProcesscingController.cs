/*
 * Controls a URP Volume's bloom from post-processing settings and turns the Volume off whenever
 * the scene named "1_CLIENT" is loaded. OnEnable watches scene loads and also checks scenes that
 * are already open. The settings subscription is separate: RegisterCallback and UnRegisterCallback
 * use a flag so the handler is added at most once, and OnDisable removes it.
 */
using Elrenex._App.Core.Settings.PostProcessing;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using VContainer;

namespace Elrenex._App.Features.CLIENT.Render
{
    public class RenderPostProcesscingController : MonoBehaviour
    {
        [Inject] private readonly GlobalSettingsManager _globalSettingsManager;
        
        [SerializeField] private Volume _volume;
        
        /// <summary>
        /// Overwritten by TryGet on every enabled settings change, so the serialized value only
        /// matters until then.
        /// </summary>
        [SerializeField] private Bloom _bloom;
        private bool _isPostProcessingCallbackRegistered;
        
        

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            // sceneLoaded only reports later loads, so scenes that are already open are checked
            // here.
            DisableForLoadedUiScenes();
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            UnRegisterCallback();
        }
        
        public void RegisterCallback()
        {
            // Skips when injection has not happened yet or the handler is already subscribed,
            // which prevents duplicate callbacks.
            if (_globalSettingsManager == null || _isPostProcessingCallbackRegistered)
                return;

            _globalSettingsManager.SubscribePostProcessingOnChanged(OnPostProcessingChanged);
            _isPostProcessingCallbackRegistered = true;
        }
        
        public void UnRegisterCallback()
        {
            if (_globalSettingsManager == null || !_isPostProcessingCallbackRegistered)
                return;

            _globalSettingsManager.UnsubscribePostProcessingOnChanged(OnPostProcessingChanged);
            _isPostProcessingCallbackRegistered = false;
        }
        
        
        private void OnPostProcessingChanged(PostProcessingSettings settings)
        {
            if (_volume == null)
            {
                LogHelper.LogError("Post-processing Volume is not assigned.");
                return;
            }

            // Turning post-processing off only disables the Volume component; the GameObject stays
            // active.
            if (!settings.IsUsePostProcessing)
            {
                ForceDisable();
                return;
            }

            // Both the component and its GameObject are enabled, undoing ForceDisable and any
            // deactivated object.
            _volume.enabled = true;
            _volume.gameObject.SetActive(true);
            // TryGet sets _bloom to null when the profile has no Bloom override, which the next
            // check reports.
            _volume.profile.TryGet(out _bloom);
            if (_bloom == null)
            {
                LogHelper.LogError("Bloom component not found in the volume profile.");
                return;
            }

            _bloom.intensity.value = settings.BloomIntensity; // Set Bloom intensity
            _bloom.threshold.value = settings.BloomThreshold; // Set Bloom threshold
            // The settings' BloomRadius is mapped onto the Bloom scatter parameter.
            _bloom.scatter.value = settings.BloomRadius; // Set Bloom radius
        }

        public void ResetForUiScene()
        {
            ForceDisable();
        }

        public void ForceDisable()
        {
            // Tolerates an unassigned Volume and only clears its enabled flag.
            if (_volume != null)
            {
                _volume.enabled = false;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (IsUiScene(scene))
            {
                ResetForUiScene();
            }
        }

        private void DisableForLoadedUiScenes()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (!IsUiScene(SceneManager.GetSceneAt(i)))
                    continue;

                ResetForUiScene();
                // One match is enough, because the reset acts on the single Volume.
                return;
            }
        }

        private static bool IsUiScene(Scene scene)
        {
            // A scene counts as a UI scene only when it is valid and named exactly "1_CLIENT".
            return scene.IsValid() && scene.name == "1_CLIENT";
        }
    }
}
