// Stand-in for Unity Addressables' Addressables: catalogs are folders, keys their files; assets load as plain engine objects, scenes as empty scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly List<ResourceLocationMap> Locators = new List<ResourceLocationMap>();
        private static readonly HashSet<string> DownloadedFiles = new HashSet<string>();

        /// <summary>
        /// Where a catalog given by URL is looked for: the folder named after the catalog file.
        /// </summary>
        public static string RuntimePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Addressables");

        /// <summary>
        /// A folder is the catalog itself; a file stands for its folder; anything else (a URL) for
        /// RuntimePath/&lt;catalog name&gt;.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath)
        {
            return Run<IResourceLocator>(() =>
            {
                var folder = Directory.Exists(catalogPath) ? catalogPath
                    : File.Exists(catalogPath) ? Path.GetDirectoryName(Path.GetFullPath(catalogPath))
                    : Path.Combine(RuntimePath, Path.GetFileNameWithoutExtension(catalogPath.Split('?', '#')[0].TrimEnd('/')));
                if (!Directory.Exists(folder))
                    throw new DirectoryNotFoundException($"No catalog folder for {catalogPath}: {folder}");
                var locator = new ResourceLocationMap(folder);
                lock (Locators)
                    Locators.Add(locator);
                return locator;
            });
        }

        public static void ClearResourceLocators()
        {
            lock (Locators)
                Locators.Clear();
        }

        /// <summary>
        /// One location per key, depending on one "bundle": the file itself, with its size.
        /// </summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key)
        {
            return Run<IList<IResourceLocation>>(() =>
            {
                var path = FindFile(key);
                var location = new ResourceLocationBase(key.ToString(), path);
                location.Dependencies.Add(new ResourceLocationBase(path, path)
                {
                    Data = new AssetBundleRequestOptions { BundleSize = new FileInfo(path).Length }
                });
                return new List<IResourceLocation> { location };
            });
        }

        /// <summary>
        /// The file's size until DownloadDependenciesAsync has fetched it, then 0.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            return Run(() =>
            {
                var path = FindFile(key);
                lock (DownloadedFiles)
                    return DownloadedFiles.Contains(path) ? 0L : new FileInfo(path).Length;
            });
        }

        /// <summary>
        /// autoReleaseHandle is ignored in this stub. In Addressables, true releases the handle
        /// once the download ends, after which the handle is no longer valid.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            return new AsyncOperationHandle(Run(() =>
            {
                var path = FindFile(key);
                lock (DownloadedFiles)
                    return DownloadedFiles.Add(path);
            }).Task);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Run(() => (TObject)CreateAsset(typeof(TObject), FindFile(key)));
        }

        /// <summary>
        /// Opens an empty scene named after the key's file.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100)
        {
            return Run(() =>
            {
                var name = Path.GetFileNameWithoutExtension(FindFile(key));
                var scene = SceneManager.CreateScene(name);
                if (activateOnLoad)
                    SceneManager.SetActiveScene(scene);
                if (loadMode == LoadSceneMode.Single)
                {
                    for (var i = SceneManager.sceneCount - 1; i >= 0; i--)
                    {
                        var other = SceneManager.GetSceneAt(i);
                        if (other != scene)
                            SceneManager.UnloadSceneAsync(other);
                    }
                }
                return new SceneInstance { Scene = scene };
            });
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
        {
            return Run(() =>
            {
                SceneManager.UnloadSceneAsync(scene.Scene);
                return scene;
            });
        }

        internal static void ClearDownloadedFiles()
        {
            lock (DownloadedFiles)
                DownloadedFiles.Clear();
        }

        private static string FindFile(object key)
        {
            lock (Locators)
            {
                foreach (var locator in Locators)
                    if (locator.TryFindFile(key.ToString(), out var path))
                        return path;
            }
            // An unknown key fails the handle with KeyNotFoundException here, whereas Addressables
            // fails it with an InvalidKeyException.
            throw new KeyNotFoundException($"No loaded catalog holds the key {key}.");
        }

        private static object CreateAsset(Type type, string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            if (type == typeof(string))
                return File.ReadAllText(path);
            if (type == typeof(byte[]))
                return File.ReadAllBytes(path);
            if (type == typeof(GameObject))
            {
                // Like a prefab asset, it outlives the scenes that use it; a model draws a (blank) mesh.
                var prefab = new GameObject(name);
                prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
                prefab.AddComponent<MeshRenderer>();
                Object.DontDestroyOnLoad(prefab);
                return prefab;
            }
            if (type == typeof(Material))
                return new Material((Shader)null) { name = name };
            if (typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            throw new InvalidOperationException($"The stand-in cannot load {path} as {type.Name}.");
        }

        /// <summary>
        /// Runs the operation at once on the calling thread, so every handle is already done when
        /// it is returned. Addressables operations generally finish on a later frame.
        /// </summary>
        private static AsyncOperationHandle<T> Run<T>(Func<T> operation)
        {
            try
            {
                return new AsyncOperationHandle<T>(Task.FromResult(operation()));
            }
            catch (Exception e)
            {
                return new AsyncOperationHandle<T>(Task.FromException<T>(e));
            }
        }
    }
}
