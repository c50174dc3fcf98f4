/*
 * Static helpers that load and unload Unity scenes chosen by SceneType, whose value is cast
 * straight to the build index. LoadSceneAsync and UnloadSceneAsync are the shared paths; they
 * check the scene's current state first and log each start, skip, finish or failure through
 * SceneTransitionFlowLogger. IsLoading records whether the loading scene was opened by
 * OpenLoadingScene. UnloadLoadingSceneAsync and Logout clear it.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using Elrenex.Core.Fusion.SceneLoader;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;


namespace Elrenex.Core.SceneLoader
{
    public class ClientSceneLoader : MonoBehaviour
    {
        /// <summary>
        /// Static and unsynchronised; it is only set after the loading scene's load has been
        /// awaited.
        /// </summary>
        public static bool IsLoading;

        private async void Awake()
        {
        }

        public static async UniTask Logout()
        {
            // Both loads use Single mode, so the loading scene first replaces everything open and
            // the client scene then replaces the loading scene.
            IsLoading = false;
            await LoadSceneAsync(SceneType.LOADING, LoadSceneMode.Single);
            await LoadSceneAsync(SceneType.CLIENT, LoadSceneMode.Single);
        }

        public static async UniTask LoadSceneAsync(SceneType sceneType, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            // Scene APIs must run on Unity's main thread, so a caller resuming on a worker thread
            // is moved back first.
            await UniTask.SwitchToMainThread();


            int sceneIndex = (int)sceneType;
            Scene sceneByBuildIndex = UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(sceneIndex);
            // Any scene already present in the scene list by this build index, even one still
            // loading, counts as present, and the call returns without loading a duplicate.
            if (sceneByBuildIndex.IsValid() || sceneByBuildIndex.isLoaded)
            {
                SceneTransitionFlowLogger.Log(
                    "ClientSceneLoader",
                    "LoadSceneSkippedAlreadyLoaded",
                    $"sceneType={sceneType} buildIndex={sceneIndex} mode={loadSceneMode}");
                return;
            }

            SceneTransitionFlowLogger.Log(
                "ClientSceneLoader",
                "LoadSceneStart",
                $"sceneType={sceneType} buildIndex={sceneIndex} mode={loadSceneMode}");

            // Awaiting the AsyncOperation through UniTask makes the following log run only after
            // the scene has finished loading.
            await UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneIndex, loadSceneMode);

            SceneTransitionFlowLogger.Log(
                "ClientSceneLoader",
                "LoadSceneDone",
                $"sceneType={sceneType} buildIndex={sceneIndex} mode={loadSceneMode} activeScene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
            LogHelper.LogWarning($"Client scene [{sceneType}] loaded !!!");
        }

        /// <summary>
        /// Unlike LoadSceneAsync, this coroutine and LoadScene below skip the check for an
        /// already-present scene.
        /// </summary>
        public static IEnumerator LoadSceneCoroutine(SceneType sceneType,
            LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            int sceneIndex = (int)sceneType;
            yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneIndex, loadSceneMode);
            LogHelper.LogWarning($"Client scene [{sceneType}] loaded !!!");
        }

        public static void LoadScene(SceneType sceneType, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene((int)sceneType, loadSceneMode);
            LogHelper.LogWarning($"Client scene [{sceneType}] loaded !!!");
        }

        public static async UniTask OpenLoadingScene()
        {
            // A second call while the flag is set only logs and returns, which keeps a second
            // additive copy of the loading scene from being loaded.
            if (!IsLoading)
            {
                SceneTransitionFlowLogger.Log(
                    "LoadingScene",
                    "OpenLoadingSceneStart");
                await LoadSceneAsync(SceneType.LOADING);
                IsLoading = true;
                SceneTransitionFlowLogger.Log(
                    "LoadingScene",
                    "OpenLoadingSceneDone",
                    $"isLoading={IsLoading}");
            }
            else
            {
                SceneTransitionFlowLogger.Log(
                    "LoadingScene",
                    "OpenLoadingSceneSkippedAlreadyOpen",
                    $"isLoading={IsLoading}");
            }
        }

        public static async UniTask OpenInGameScene()
        {
            await LoadSceneAsync(SceneType.IN_GAME);
        }

        public static async UniTask OpenLoginScene()
        {
            await LoadSceneAsync(SceneType.LOGIN, LoadSceneMode.Single);
        }

        public static async UniTask UnloadLoadingSceneAsync()
        {
            SceneTransitionFlowLogger.Log(
                "LoadingScene",
                "UnloadLoadingSceneStart",
                $"isLoading={IsLoading}");
            await UnloadSceneAsync(SceneType.LOADING);
            // Cleared even when the unload was skipped or failed, because UnloadSceneAsync handles
            // both cases internally and returns normally.
            IsLoading = false;
            SceneTransitionFlowLogger.Log(
                "LoadingScene",
                "UnloadLoadingSceneDone",
                $"isLoading={IsLoading}");
        }

        public static async UniTask UnloadClientSceneAsync()
        {
            await UnloadSceneAsync(SceneType.CLIENT);
        }

        public static async UniTask LoadFallBackScene()
        {
            await LoadSceneAsync(SceneType.FALL_BACK);
        }

        public static async UniTask UnloadFallBackScene()
        {
            await UnloadSceneAsync(SceneType.FALL_BACK);
        }

        public static async UniTask UnloadIntroScene()
        {
            await UnloadSceneAsync(SceneType.INTRO);
        }

        private static async UniTask UnloadSceneAsync(SceneType sceneType)
        {
            try
            {
                int sceneIndex = (int)sceneType;
                var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(sceneIndex);
                // Unloading a scene that is absent or not fully loaded is treated as done and only
                // logged.
                if (!scene.IsValid() || !scene.isLoaded)
                {
                    SceneTransitionFlowLogger.Log(
                        "ClientSceneLoader",
                        "UnloadSceneSkippedNotLoaded",
                        $"sceneType={sceneType} buildIndex={sceneIndex} valid={scene.IsValid()} loaded={scene.isLoaded}");
                    return;
                }

                SceneTransitionFlowLogger.Log(
                    "ClientSceneLoader",
                    "UnloadSceneStart",
                    $"sceneType={sceneType} buildIndex={sceneIndex} sceneName={scene.name}");

                // UnloadAllEmbeddedSceneObjects also releases objects that were created in and
                // belong to the unloaded scene.
                await UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneIndex, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);

                SceneTransitionFlowLogger.Log(
                    "ClientSceneLoader",
                    "UnloadSceneDone",
                    $"sceneType={sceneType} buildIndex={sceneIndex}");
                LogHelper.LogWarning($"Client scene [{sceneType}] Unloaded !!!");
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers never see an exception from an
                // unload and simply continue.
                SceneTransitionFlowLogger.Log(
                    "ClientSceneLoader",
                    "UnloadSceneFailed",
                    $"sceneType={sceneType} buildIndex={(int)sceneType} error={e.Message}");
                LogHelper.LogWarning($"Can't unload [{(int)sceneType}] !!!" + e);
            }
        }
    }
}
