/*
 * Loads a remote Addressables content catalog once at start, then switches between additively
 * loaded Addressable scenes by key. Before each new load it unloads one previously loaded scene
 * with a different key. Every successful load is stored in a dictionary so it can be found and
 * unloaded on a later call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Elrenex._App.Core.DemoLoadMultiScenes
{
    public class DemoLoadMultiScenes : MonoBehaviour
    {
        string catalogUrl = "https://res.contoso.example/addressables/catalog_2025.03.12.08.43.59.json";
        /// <summary>
        /// Maps each scene key to the SceneInstance needed to unload that scene later; only loads
        /// that succeeded are added.
        /// </summary>
        Dictionary<string, SceneInstance> loadedScenes = new Dictionary<string, SceneInstance>();
        private bool isCatalogLoaded;

        private void Start()
        {
            LoadCatalogAsync();
        }

        private async Task LoadCatalogAsync()
        {
            // The flag is set only after the catalog load completes, so a second call made before
            // then would start another load.
            if (isCatalogLoaded) return;
            await Addressables.LoadContentCatalogAsync(catalogUrl).Task;
            isCatalogLoaded = true;
            Debug.Log("Download assets complete");
        }

        [ContextMenu("LoadingSceneAsync")]
        public async void LoadingSceneAsync(string sceneKey)
        {
            // A key that is already loaded returns at once, so repeating the same key neither
            // reloads nor unloads anything.
            if (loadedScenes.ContainsKey(sceneKey))
            {
                return;
            }

            foreach (var kvp in loadedScenes)
            {
                if (kvp.Key != sceneKey)
                {
                    Debug.Log("Unloading previous scene: " + kvp.Key);
                    await Addressables.UnloadSceneAsync(kvp.Value).Task;
                    loadedScenes.Remove(kvp.Key);
                    // Only the first entry with a different key is unloaded per call. Breaking
                    // right after Remove also stops the enumeration, which would otherwise throw
                    // on the modified dictionary.
                    break;
                }
            }

            // Begin loading the scene asynchronously, allowing it to finish initialization silently.
            var handle = Addressables.LoadSceneAsync(sceneKey, LoadSceneMode.Additive, true);
            await handle.Task;

            // On failure the key is not recorded, so a later call with the same key tries the load
            // again.
            if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
            {
                loadedScenes[sceneKey] = handle.Result;
                Debug.Log("Loading scene successfully: " + sceneKey);
            }
            else
            {
                Debug.LogError("Failed to load scene: " + sceneKey);
            }
        }
    }
}
