/*
 * Wraps Unity Addressables so callers pass a catalog alias and a key. Each public method first
 * awaits that alias's catalog load, then runs one Addressables operation and throws if it did not
 * succeed. Catalog loads are cached as tasks per alias under a single lock, so concurrent callers
 * share one load. A faulted load is retried on the next request. RegisterCatalogAlias must come
 * before any call that uses the alias.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Elrenex.Core.Addressable
{
    /// <summary>
    /// Loads addressables from the content catalogs of several projects, each registered under an
    /// alias. A catalog is loaded the first time one of its keys is asked for.
    /// </summary>
    public class MultiProjectAddressableLoader
    {
        /// <summary>
        /// The URL map doubles as the lock object that guards both dictionaries.
        /// </summary>
        private readonly Dictionary<string, string> _catalogUrlsByAlias = new Dictionary<string, string>();
        private readonly Dictionary<string, Task<IResourceLocator>> _catalogsByAlias = new Dictionary<string, Task<IResourceLocator>>();

        /// <summary>
        /// Registering an alias again replaces its URL and drops the cached task, so the next
        /// request loads from the new URL. The locator already added to Addressables is not removed
        /// here.
        /// </summary>
        public void RegisterCatalogAlias(string catalogUrl, string alias)
        {
            lock (_catalogUrlsByAlias)
            {
                _catalogUrlsByAlias[alias] = catalogUrl;
                _catalogsByAlias.Remove(alias);
            }
        }

        public void UnloadAllCatalogs()
        {
            lock (_catalogUrlsByAlias)
            {
                _catalogUrlsByAlias.Clear();
                _catalogsByAlias.Clear();
            }
            // Runs outside the lock and clears every locator Addressables holds, not only the ones
            // loaded through this class.
            Addressables.ClearResourceLocators();
        }

        /// <summary>
        /// Bytes still to download for the key; 0 once its bundles are cached.
        /// </summary>
        public async Task<long> GetDownloadSizeAsync(string catalogAlias, string key)
        {
            await LoadCatalogAsync(catalogAlias);
            // The size comes from Addressables for the key across all loaded locators; the alias
            // only decides which catalog is loaded first.
            return await Complete(Addressables.GetDownloadSizeAsync(key));
        }

        /// <summary>
        /// The full size of the bundles the key depends on, cached or not.
        /// </summary>
        public async Task<long> GetDependencyBundleSizeAsync(string catalogAlias, string key, bool includeNestedDependencies = false)
        {
            await LoadCatalogAsync(catalogAlias);
            var locations = await Complete(Addressables.LoadResourceLocationsAsync(key));
            // counted collects bundle internal ids across all locations, so a bundle shared by
            // several locations is summed once.
            var counted = new HashSet<string>();
            long size = 0;
            foreach (var location in locations)
                size += SumBundleSizes(location.Dependencies, includeNestedDependencies, counted);
            return size;
        }

        public async Task DownloadAssetAsync(string catalogAlias, string key, IProgress<float> progress,
            CancellationToken cancellationToken, bool autoReleaseHandle)
        {
            await LoadCatalogAsync(catalogAlias);
            // Cancellation is checked once, before the download starts; the token is not passed to
            // Addressables.
            cancellationToken.ThrowIfCancellationRequested();
            var handle = Addressables.DownloadDependenciesAsync(key, autoReleaseHandle);
            await handle.Task;
            // On failure the operation's exception is rethrown if present, otherwise a generic
            // exception naming alias and key. progress only ever receives a final 1 on success.
            if (handle.Status != AsyncOperationStatus.Succeeded)
                throw handle.OperationException ?? new Exception($"Download of {catalogAlias}:{key} failed.");
            progress?.Report(1f);
        }

        public async Task<T> LoadAssetAsync<T>(string catalogAlias, string key)
        {
            await LoadCatalogAsync(catalogAlias);
            return await Complete(Addressables.LoadAssetAsync<T>(key));
        }

        public async Task<SceneInstance> LoadSceneAsync(string catalogAlias, string key, LoadSceneMode mode)
        {
            await LoadCatalogAsync(catalogAlias);
            return await Complete(Addressables.LoadSceneAsync(key, mode));
        }

        private Task<IResourceLocator> LoadCatalogAsync(string catalogAlias)
        {
            lock (_catalogUrlsByAlias)
            {
                // A cached task that has not faulted is returned even while it is still running,
                // so callers wait on the same load. A faulted task is replaced by a fresh load.
                if (_catalogsByAlias.TryGetValue(catalogAlias, out var loading) && !loading.IsFaulted)
                    return loading;
                // For an unregistered alias this throws inside the caller's async method, so it
                // surfaces through the task that method returns.
                if (!_catalogUrlsByAlias.TryGetValue(catalogAlias, out var catalogUrl))
                    throw new KeyNotFoundException($"No catalog registered under the alias {catalogAlias}.");
                loading = Complete(Addressables.LoadContentCatalogAsync(catalogUrl));
                // The new task is stored before the lock is released, so a second caller cannot
                // start a duplicate load.
                _catalogsByAlias[catalogAlias] = loading;
                return loading;
            }
        }

        private static long SumBundleSizes(IList<IResourceLocation> dependencies, bool nested, HashSet<string> counted)
        {
            long size = 0;
            foreach (var dependency in dependencies)
            {
                // Only dependencies whose Data is AssetBundleRequestOptions count, and only the
                // first time their InternalId is seen. For example, A (1 MB), B (2 MB) and A again
                // total 3 MB.
                if (dependency.Data is AssetBundleRequestOptions bundle && counted.Add(dependency.InternalId))
                    size += bundle.BundleSize;
                // The walk recurses into nested dependencies even when the parent bundle was
                // already counted; the shared set still stops double counting.
                if (nested)
                    size += SumBundleSizes(dependency.Dependencies, true, counted);
            }
            return size;
        }

        private static async Task<T> Complete<T>(AsyncOperationHandle<T> handle)
        {
            // Awaiting the task does not throw on failure by itself, so the status check below
            // turns a failed operation into an exception.
            var result = await handle.Task;
            if (handle.Status != AsyncOperationStatus.Succeeded)
                throw handle.OperationException ?? new Exception("Addressables operation failed.");
            return result;
        }
    }
}
