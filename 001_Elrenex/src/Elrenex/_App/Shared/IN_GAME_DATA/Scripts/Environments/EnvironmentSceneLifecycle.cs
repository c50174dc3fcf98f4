/*
 * Tracks which environment scene is loaded and whether a switch to another environment is in
 * progress, so overlapping asynchronous switch requests can be told apart. Each BeginSwitch bumps
 * a Generation counter and returns it as a token; a caller that awaits loading can pass that token
 * to IsCurrentSwitch and drop its result if a newer BeginSwitch or a ResetSwitch has happened
 * since. The in-progress state (IsSwitching, RequestedEnvironmentId) is kept apart from the loaded
 * state (CurrentEnvironmentId, CurrentSceneKeyName, CurrentSceneHandle), and each group is cleared
 * by its own methods.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    internal sealed class EnvironmentSceneLifecycle
    {
        public bool IsSwitching { get; private set; }
        /// <summary>
        /// Only ever incremented, so a token from an earlier BeginSwitch never equals the current
        /// value again.
        /// </summary>
        public int Generation { get; private set; }
        public string RequestedEnvironmentId { get; private set; }
        public string CurrentEnvironmentId { get; private set; }
        public string CurrentSceneKeyName { get; private set; }
        public UnityEngine.SceneManagement.Scene CurrentSceneHandle { get; private set; }

        public bool HasCurrentScene
        {
            get { return CurrentSceneHandle.IsValid(); }
        }

        /// <summary>
        /// Returns true for a blank id, for the id already loaded when the caller reports it ready
        /// and no switch is running, or for the id already being switched to. Example: while
        /// switching to "forest", "forest" is skipped but "desert" returns false, and its
        /// BeginSwitch supersedes the first switch.
        /// </summary>
        public bool ShouldSkipSwitch(string environmentId, bool currentEnvironmentReady)
        {
            if (string.IsNullOrWhiteSpace(environmentId))
                return true;

            if (currentEnvironmentReady &&
                !IsSwitching &&
                string.Equals(CurrentEnvironmentId, environmentId, StringComparison.Ordinal))
            {
                return true;
            }

            return IsSwitching &&
                   string.Equals(RequestedEnvironmentId, environmentId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Increments Generation before storing the request, so the returned token is unique and
        /// any token handed out earlier no longer matches.
        /// </summary>
        public int BeginSwitch(string environmentId, string sceneKeyName)
        {
            Generation++;
            RequestedEnvironmentId = environmentId;
            IsSwitching = true;
            return Generation;
        }

        /// <summary>
        /// All three conditions must hold: a completed, failed or reset switch clears IsSwitching,
        /// and a newer BeginSwitch changes Generation.
        /// </summary>
        public bool IsCurrentSwitch(int generation, string environmentId)
        {
            return IsSwitching &&
                   generation == Generation &&
                   string.Equals(RequestedEnvironmentId, environmentId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Records the loaded scene but leaves IsSwitching set; the switch stays open until
        /// CompleteSwitch or FailSwitch.
        /// </summary>
        public void MarkSceneLoaded(SceneInstance scene, string environmentId, string sceneKeyName)
        {
            CurrentSceneHandle = scene.Scene;
            CurrentEnvironmentId = environmentId;
            CurrentSceneKeyName = sceneKeyName;
        }

        public void CompleteSwitch()
        {
            IsSwitching = false;
            RequestedEnvironmentId = null;
        }

        public void FailSwitch()
        {
            IsSwitching = false;
            RequestedEnvironmentId = null;
        }

        /// <summary>
        /// Bumping Generation as well makes any switch still awaiting fail its IsCurrentSwitch
        /// check.
        /// </summary>
        public void ResetSwitch()
        {
            IsSwitching = false;
            RequestedEnvironmentId = null;
            Generation++;
        }

        public void ClearCurrent()
        {
            CurrentEnvironmentId = null;
            CurrentSceneKeyName = null;
            CurrentSceneHandle = default;
        }

        public async UniTask UnloadCurrentSceneAsync()
        {
            if (CurrentSceneHandle.IsValid())
            {
                // The handle is cleared before awaiting, so HasCurrentScene is already false while
                // the unload runs and a second call does not unload the same scene again.
                var sceneHandle = CurrentSceneHandle;
                CurrentSceneHandle = default;
                var unloadOperation = SceneManager.UnloadSceneAsync(sceneHandle, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
                if (unloadOperation != null)
                    await unloadOperation;
            }
        }

        public async UniTask UnloadSceneAsync(UnityEngine.SceneManagement.Scene scene)
        {
            if (scene.IsValid() && scene.isLoaded)
            {
                var unloadOperation = SceneManager.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
                if (unloadOperation != null)
                    await unloadOperation;

                // Clears the handle only if it still refers to the scene just unloaded, checked
                // after the await so a scene recorded in the meantime is kept.
                if (CurrentSceneHandle.IsValid() && CurrentSceneHandle.handle == scene.handle)
                    CurrentSceneHandle = default;
            }
        }
    }
}
