/*
 * A networked child component that loads a serialized terrain under its own GameObject and reports
 * completion through a shared static TaskCompletionSource. On the state-authority side, spawning
 * loads the terrain from the server asset folder when a terrains folder exists, and otherwise
 * completes the signal at once. Other peers start in OnComponentsLoaded. They try the client
 * folder immediately and again each time the room settings report a finished unzip. Despawning
 * completes any pending signal with false and replaces it with a fresh one.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Elrenex.Shared.VContainer;
using Elrenex.Shared.Manager;
using Cysharp.Threading.Tasks;
using Fusion;
using Elrenex.Core.Coroutine;
using Elrenex.Core.Ioc;
using Elrenex.Core.JobManager;
using Elrenex.Core.Log;
using Elrenex.Core.Terrains;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Shared.Utils;
using Unity.Collections;
using VContainer;
using UnityEngine;

#endregion

namespace Elrenex._App.Features.SERVER.SETUP_OBJECT_SYNC.Scripts.ChildComponent
{
    [Injectable(Scope.IN_GAME)]
    public class WorldTemplateSyncObjectNetwork : ChildComponentNetworkBase, ICoroutineRunner
    {
        /// <summary>
        /// Static, so every instance shares one signal until despawn replaces it. TrySetResult keeps
        /// only the first outcome, and later true or false results are dropped.
        /// </summary>
        public static TaskCompletionSource<bool> CompletionSignal { get; private set; } = new TaskCompletionSource<bool>(false);

        [SerializeField] private string directoryPath;
        private GameObject _terrain;

        [Inject] private IJobManager _jobManager;
        /// <summary>
        /// Set before the load is awaited, so another unzip notification during loading does not
        /// start a second load.
        /// </summary>
        private bool isGeneratedTerain;
        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void OnIsOnChanged()
        {
        }

        protected override void SpawnedOverride()
        {
            if (HasStateAuthority)
            {
                if (TerrainSerializer.HasExistsFolderTerrain(
                        Path.Combine(Constant.ASSET_PATH_SERVER, "Assets", "terrains")))
                {
                    // Each component loads from a subfolder named after its Id.
                    GenerateTerrain(Path.Combine(Constant.ASSET_PATH_SERVER, "Assets", "terrains", Id.ToString()));
                }
                else
                {
                    // With no terrains folder, completes the signal with true at once, so anyone
                    // awaiting it is not left waiting.
                    CompletionSignal.TrySetResult(true);
                }
            }
        }

        /// <summary>
        /// Forwards to MonoBehaviour.StartCoroutine. This lets the component pass itself as the
        /// coroutine runner to TerrainSerializer.DeserializeAsync.
        /// </summary>
        Coroutine ICoroutineRunner.StartCoroutine(IEnumerator routine) => StartCoroutine(routine);

        public override void OnComponentsLoaded()
        {
            if (!HasStateAuthority)
            {
                var roomSettings = InGameLifeTimeScope.Instance.InGamePresenter.GetManager<InGameDataManager>()
                    .RoomSettingsController;
                // Without terrain in the room settings, the client does not subscribe to unzip
                // events at all.
                if (!(bool)roomSettings.RoomSettings.IsHaveTerrain)
                {
                    return;
                }

                roomSettings.OnUnZipCompleted += OnRoomSettingsController_OnUnZipCompleted;
                // This direct call covers an unzip that finished before the subscription was made.
                // The handler does not read its argument.
                OnRoomSettingsController_OnUnZipCompleted(string.Empty);
            }
        }

        private void OnRoomSettingsController_OnUnZipCompleted(string extractPath)
        {
            // Checks only that the shared terrains folder exists, then loads the Id subfolder.
            if (TerrainSerializer.HasExistsFolderTerrain(
                    Path.Combine(Constant.ASSET_PATH_CLIENT, "Assets", "terrains")))
            {
                if (!isGeneratedTerain)
                {
                    GenerateTerrain(Path.Combine(Constant.ASSET_PATH_CLIENT, "Assets", "terrains", Id.ToString()));
                }
            }
        }

        private async void GenerateTerrain(string path)
        {
            isGeneratedTerain = true;
            LogHelper.Log("GenerateTerrain Client" + path);
            _terrain = await TerrainSerializer.DeserializeAsync(Vector3.zero, path, this);

            // Parents the loaded terrain to this object at zero local position, so it sits at the
            // component's origin.
            _terrain.transform.SetParent(gameObject.transform);
            _terrain.transform.localPosition = Vector3.zero;
            CompletionSignal.TrySetResult(true);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            base.Despawned(runner, hasState);
            // Completes the old signal before replacing it, so code still awaiting that instance
            // receives false rather than waiting forever.
            CompletionSignal.TrySetResult(false);
            CompletionSignal = new TaskCompletionSource<bool>(false);
        }

        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
        }
    }
}
