/*
 * Loads and unloads networked scenes through a server NetworkRunner, which must be set with
 * SetServerRunner before either call. Only a runner with scene authority does any work; on other
 * runners both methods complete at once without loading or unloading anything.
 */
using Cysharp.Threading.Tasks;
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Shared.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;
using VContainer;

namespace Elrenex.Core.Fusion.SceneLoader
{
    public class ServerSceneLoader : MonoBehaviour
    {
        private NetworkRunner _serverRunner;

        public void SetServerRunner(NetworkRunner serverRunner)
        {
            _serverRunner = serverRunner;
        }

        public async UniTask LoadSceneAsync(SceneType sceneType, LoadSceneMode loadSceneMode = LoadSceneMode.Additive,
            string customElrenexWorldScene = "")
        {
            if (_serverRunner.IsSceneAuthority)
            {
                // A custom scene name takes priority; otherwise the SceneType value is used as the
                // build index, so a value of 3 loads build scene 3.
                if (string.IsNullOrEmpty(customElrenexWorldScene))
                {
                    await _serverRunner.LoadScene(SceneRef.FromIndex((int)sceneType), loadSceneMode).ToUniTask();
                }
                else
                {
                    await _serverRunner.LoadScene(customElrenexWorldScene, loadSceneMode).ToUniTask();
                }

                // Logged after the load finishes, and sceneType is printed even when the custom
                // name was loaded.
                LogHelper.LogWarning($"Sync scene [{sceneType}] loaded !!! "+" : "+customElrenexWorldScene);
            }
        }

        public async UniTask UnloadSceneAsync(SceneType sceneType)
        {
            if (_serverRunner.IsSceneAuthority)
            {
                // Unloads by the SceneType build index; the await ends when the runner finishes
                // unloading.
                await _serverRunner.UnloadScene(SceneRef.FromIndex((int)sceneType)).ToUniTask();
            }
        }
    }
}
