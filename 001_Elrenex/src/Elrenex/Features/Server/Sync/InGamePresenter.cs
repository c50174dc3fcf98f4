/*
 * Gathers the injected manager fields by reflection into a dictionary keyed by type the first time
 * any manager is requested, and GetManager<T> serves every lookup from that dictionary. It also
 * offers a context-menu action that loads an addressable scene additively and logs whether the
 * load succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Features.Sync.Event;
using Elrenex.Core;
using Elrenex.Core.Download;
using Elrenex.Core.Ioc;
using VContainer;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.IN_GAME)]
    public class InGamePresenter : MonoBehaviour
    {
        [Inject] public readonly IDownloadManager DownloadManager;
        [Inject] public readonly PlayerRemoteController PlayerRemoteController;
        [Inject] public readonly GameEventManager GameEventManager;
        [Inject] public readonly ElrenexApi ElrenexApi;
        [Inject] public readonly InGameDataManager InGameDataManager;
        [Inject] public readonly MediaResourcesManager MediaResourcesManager;
        [Inject] public readonly DJGroupsManager DJGroupsManager;
        [Inject] public readonly SpectrumManager SpectrumManager;
        [Inject] public readonly StreamsProjectorManager StreamsProjectorManager;
        [Inject] public readonly EnvironmentEventManager EnvironmentEventManager;
        
        public bool IsServer;
        
        private readonly Dictionary<Type, object> _managers = new ();
        private bool _initialized;

        /// <summary>
        /// Scans the public and private instance fields that carry [Inject] and stores each
        /// non-null value under its declared field type. A null field only logs a warning and is
        /// left out, so GetManager for that type throws. The _initialized flag makes the scan run
        /// once, so fields injected after the first call are never picked up.
        /// </summary>
        public void InitializeManagers()
        {
            if (_initialized) return;

            var fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var field in fields.Where(field => field.IsDefined(typeof(InjectAttribute), false)))
            {
                var value = field.GetValue(this);
                if (value != null) _managers[field.FieldType] = value;
                else LogHelper.LogWarning($"Field {field.Name} of type {field.FieldType} is null. Ensure it is properly injected.");
            }

            _initialized = true;
        }

        /// <summary>
        /// Looks up the exact type key, so T must be the field's declared type: IDownloadManager
        /// resolves, but a base class or another interface of a field's type throws
        /// InvalidOperationException.
        /// </summary>
        public T GetManager<T>()
        {
            InitializeManagers();
            if (_managers.TryGetValue(typeof(T), out object manager)) return (T)manager;
            throw new InvalidOperationException($"Manager of type {typeof(T)} not found.");
        }

        [ContextMenu("LoadingSceneAsync")]
        public async void LoadingSceneAsync()
        {
            string sceneKey = "Elrenex_UserId_WorldId.unity";

            // Loads the scene additively with activateOnLoad set to true and priority 100; the
            // Completed handler only logs success or failure.
            UnityEngine.AddressableAssets.Addressables.LoadSceneAsync(sceneKey,
                    UnityEngine.SceneManagement.LoadSceneMode.Additive, true, 100)
                .Completed += (asyncHandle) =>
                {
                    if (asyncHandle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                    {
                        LogHelper.Log("Loading scene successfully");
                    }
                    else
                    {
                        LogHelper.LogError("Failed to load scene: " + sceneKey);
                    }
                };

        }
    }
}
