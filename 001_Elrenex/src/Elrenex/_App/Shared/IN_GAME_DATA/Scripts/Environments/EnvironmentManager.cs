/*
 * Loads and switches environment scenes for a room layout, stamping each switch with a generation
 * number so that only callbacks from the newest request take effect. When a layout is loaded, the
 * environment table is rebuilt and the default entry is switched to. The scene is downloaded
 * additively, the previous environment is shut down and its scene unloaded, and the new scene is
 * made active; on clients an Environment component is then created and initialized before the
 * loading scene is unloaded. Alongside that flow, MeshRenderers from the environment scene, local
 * objects and sync object visuals are gathered into GPU instancing data, one build at a time
 * behind a single-slot semaphore. Stage light timeline and music sync coordinators are created
 * lazily, and a timeline embedded in the environment data is applied only when nothing of higher
 * priority is waiting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Elrenex;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex._App.Features.SERVER;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Client.StageLight;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Core;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.SceneLoader;
using Elrenex.GPUInstancing;
using Elrenex.Shared;
using Elrenex.Shared.Datas;
using Elrenex.Shared.LocalObject;
using Elrenex.Shared.VContainer;
using RENLELOR.Features.Loading;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    // Environment 機能の入り口。環境データを内部保持し、シーン切り替え要求を最新 generation のみ反映する。
    [Injectable(Scope.IN_GAME)]
    public class EnvironmentManager : MonoBehaviour, IStageLightTimelineTarget
    {
        /// <summary>
        /// Static, so subscribers are shared across instances. It is raised only at the end of a
        /// successful scene callback, and only when no EnvironmentSyncManager has been assigned.
        /// </summary>
        static public event Action OnUserHomeLoadDone;

        #region フィールド
        //フィールド
        private readonly Dictionary<string, EnvironmentData> _environments = new();
        /// <summary>
        /// Assigned only in the client branch of OnSceneDownloaded, so on a server it stays null.
        /// Cleared by shutdown, stale cleanup and ResetData.
        /// </summary>
        private IEnvironment _currentEnvironment;
        /// <summary>
        /// Holds the switch generation, the requested and current environment ids and the handle of
        /// the loaded environment scene. Every staleness check in this class asks it.
        /// </summary>
        private readonly EnvironmentSceneLifecycle _sceneLifecycle = new();
        /// <summary>
        /// Initial and maximum count of 1, so only one GPU instancing generation runs at a time.
        /// Full rebuilds and additive batches queue behind each other instead of writing into the
        /// extractor at once.
        /// </summary>
        private readonly SemaphoreSlim _gpuInstancingBuildLock = new(1, 1);
        /// <summary>
        /// Keeps queued sync-visual renderers in arrival order. The set below only rejects
        /// duplicates, so the two must always be cleared together.
        /// </summary>
        private readonly List<MeshRenderer> _pendingSyncGpuInstancingRenderers = new(256);
        private readonly HashSet<MeshRenderer> _pendingSyncGpuInstancingRendererSet = new();
        /// <summary>
        /// True only after a client-side InitializeAsync finished for the current switch, or after
        /// a failed switch left a working previous environment in place. It gates the rebuild after
        /// the loading filter is restored, stage light readiness, and the embedded timeline retry.
        /// </summary>
        private bool _currentEnvironmentInitializeCompleted;
        /// <summary>
        /// Makes the component-setup GPU instancing pass run once per switch. It is reset when a
        /// switch begins, when the default environment is created, and in ResetData.
        /// </summary>
        private bool _componentSetupGpuInstancingGenerated;
        /// <summary>
        /// Belongs to the latest full rebuild only. Each new rebuild cancels and replaces it, which
        /// aborts an older rebuild that is still waiting or running.
        /// </summary>
        private CancellationTokenSource _instancingCts;
        /// <summary>
        /// True from the moment a flush starts until its finally block. While it is set, new sync
        /// visuals only join the pending list and do not start another flush.
        /// </summary>
        private bool _syncGpuInstancingFlushScheduled;
        /// <summary>
        /// Both coordinators are created on first use by the Ensure methods below. OnDisable drops
        /// them, so they are rebuilt after the component is enabled again.
        /// </summary>
        private StageLightTimelineCoordinator _stageLightTimelineCoordinator;
        private StageLightMusicSyncCoordinator _stageLightMusicSyncCoordinator;
        /// <summary>
        /// Incremented for each embedded timeline request. An asynchronous prepare applies its
        /// result only if this value has not moved on in the meantime.
        /// </summary>
        private int _embeddedStageLightTimelineRequestVersion;

        //SerializeField
        [Header("Stage Light Timeline Test")]
        [FormerlySerializedAs("layoutJson")]
        [SerializeField]
        private TextAsset timelineJson;
        /// <summary>
        /// SetTimelineTest clamps this to zero or more before use.
        /// </summary>
        [SerializeField]
        private float timelineTestStartTimeSec = 0f;

        /// <summary>
        /// When this is null, OnUserHomeLoadDone is raised after a switch completes. SetSyncManager
        /// can assign it at runtime.
        /// </summary>
        [SerializeField] private EnvironmentSyncManager _environmentSyncManager;
        /// <summary>
        /// When this is null, every GPU instancing path returns without doing anything.
        /// </summary>
        [SerializeField] public InstancingDataExtractorRuntime InstancingDataExtractorRuntime;
        /// <summary>
        /// Can be left empty in the inspector. EnsureColliderProxyRuntime finds or creates it when
        /// runtime proxies are enabled.
        /// </summary>
        [SerializeField] private EnvironmentColliderProxyRuntime _colliderProxyRuntime;
        [SerializeField] public LightBeamConfigSettings LightBeamConfigSettings;
        /// <summary>
        /// When this is blank, the name of the TextAsset is used as the source id.
        /// </summary>
        [SerializeField] private string timelineTestSourceId = "TimelineTest";
        /// <summary>
        /// When false, EnsureColliderProxyRuntime returns null, so every collider proxy rebuild and
        /// add does nothing.
        /// </summary>
        [SerializeField] private bool _enableRuntimeColliderProxies = false;
        [SerializeField] private bool _enableLightingDebugLog = false;
        /// <summary>
        /// Passed to the extractor's runtime options before every generation, so a change takes
        /// effect on the next build.
        /// </summary>
        [SerializeField] private bool _enableLightmappedGpuInstancing = true;
        [SerializeField] private bool _forceKeepLoadedSceneActive = true;

        //Inject
        [VContainer.Inject] private ProcessingManagerForDownload _processingManager;
        [VContainer.Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        /// <summary>
        /// Handed to the music sync coordinator as a lambda, so the coordinator always reads the
        /// injected value at call time.
        /// </summary>
        [VContainer.Inject] private PlaylistDataStorage _playlistDataStorage;
        
        //Other
        public string CurrentLocomotion = null;

        private ClientRunner _clientRunner;

        #endregion

        #region Method - UnityEvent
        // Unity の Awake。初期参照の解決や Inspector 値の保証を担当する。

        private void Awake()
        {
            _clientRunner = FindAnyObjectByType<ClientRunner>();
        }


        // Unity の OnEnable。イベント購読や表示開始時の副作用はここに集約する。

        void OnEnable()
        {
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "OnEnableLoadLoadingSceneAdditiveStart", null, this);
            // Loads the loading scene additively as soon as the manager is enabled. OnDisable
            // unloads it again if it is still loaded, and a successful switch unloads it through
            // ClientSceneLoader.
            SceneManager.LoadScene("5_LOADING",LoadSceneMode.Additive);
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "OnEnableSubscribed", null, this);
            // Every subscription here is removed in OnDisable. The layout event is what starts the
            // whole flow, through Initializes.
            LayoutModelLoader.OnLoaded += Initializes;
            ProcessingManagerForComponent.OnAllComponentSetupDone += OnAllComponentSetupDone;
            ParentSyncObjectController.OnVisualLoaded += OnSyncObjectVisualLoaded;
            CameraFilterLoadingWorldProgress.OnLayerFilterRestored += OnLoadingLayerFilterRestored;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
            ClientRunner.OnServerChanged += OnListenerServerChanged;
            // Creating the music sync coordinator also creates the timeline coordinator, because
            // its constructor calls EnsureStageLightTimelineCoordinator.
            EnsureStageLightMusicSyncCoordinator().SetNetworkAudioEventsEnabled(true);
        }

        /// <summary>
        /// Only a true value re-enables network audio events. A false value is logged and nothing
        /// else happens.
        /// </summary>
        void OnListenerServerChanged(bool isChanged)
        {
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "OnServerChangedReceived", $"isChanged={isChanged}", this);

            if (isChanged)
                EnsureStageLightMusicSyncCoordinator().SetNetworkAudioEventsEnabled(true);
        }

        // 全コンポーネントの Setup 完了を受けて、LocalObject の GPU Instancing を生成する。
        // await を扱うため、イベントハンドラだけ async void とする。
        private async void OnAllComponentSetupDone()
        {
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "OnAllComponentSetupDoneReceived", $"gpuInstancingGenerated={_componentSetupGpuInstancingGenerated}", this);

            // The flag is set before the await. A second setup-done event that arrives while
            // generation is still running therefore also returns here, and the pass runs once per
            // switch.
            if (_componentSetupGpuInstancingGenerated)
                return;

            _componentSetupGpuInstancingGenerated = true;
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "GenerateGpuInstancingAfterComponentSetupStart", null, this);
            await GenerateGpuInstancingForLocalObjectsAsync();
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "GenerateGpuInstancingAfterComponentSetupDone", null, this);
        }

        /// <summary>
        /// Sync object visuals are not built right away. They are batched into the pending queue
        /// and flushed once per frame.
        /// </summary>
        private void OnSyncObjectVisualLoaded(ParentSyncObjectController syncObject)
        {
            QueueGpuInstancingForSyncObject(syncObject);
        }

        /// <summary>
        /// The additive paths skip all work while the loading layer filter is active. This handler
        /// catches up once the filter is lifted by doing a full rebuild over every current
        /// renderer, but only if the current environment finished initializing.
        /// </summary>
        private async void OnLoadingLayerFilterRestored()
        {
            // Used only for logging: the component's GameObject name when the environment is a
            // Component, otherwise the lifecycle's current id, otherwise the text "<null>".
            var currentEnvironmentName = _currentEnvironment is Component component
                ? component.name
                : _sceneLifecycle.CurrentEnvironmentId ?? "<null>";
            SceneTransitionFlowLogger.Log(
                nameof(EnvironmentManager),
                "LoadingLayerFilterRestoredReceived",
                $"currentEnvironmentInitializeCompleted={_currentEnvironmentInitializeCompleted} current={currentEnvironmentName}",
                this);

            if (_currentEnvironmentInitializeCompleted == false)
                return;

            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "GenerateGpuInstancingAfterLayerFilterRestoreStart", null, this);
            await GenerateGpuInstancingForCurrentRenderersAsync();
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "GenerateGpuInstancingAfterLayerFilterRestoreDone", null, this);
        }

        /// <summary>
        /// Full rebuild: the extractor's existing data is cleared and regenerated from the
        /// environment scene, local objects and sync visuals together.
        /// </summary>
        private async UniTask GenerateGpuInstancingForCurrentRenderersAsync()
        {
            // The previous rebuild's token is cancelled before a new one is made. An older rebuild
            // that is still waiting on the lock gets OperationCanceledException from WaitAsync,
            // which the catch below treats as normal.
            _instancingCts?.Cancel();
            _instancingCts?.Dispose();
            _instancingCts = new CancellationTokenSource();
            var ct = _instancingCts.Token;

            try
            {
                if (InstancingDataExtractorRuntime == null)
                    return;

                // Nothing is built while the loading filter is active. The restore event triggers
                // this method again afterwards.
                if (CameraFilterLoadingWorldProgress.IsLayerFilterActive)
                    return;

                var renderers = CollectGpuInstancingRenderers();
                if (renderers.Length == 0)
                    return;

                // clearExistingData is true here because this pass replaces everything the
                // additive batches added before.
                await GenerateGpuInstancingForRenderersAsync(renderers, clearExistingData: true, ct);
            }
            catch (OperationCanceledException)
            {
                // Ignore: Re-generated
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"[EnvironmentManager] Generate GPU instancing failed: {ex.Message}");
            }
        }

        private void QueueGpuInstancingForSyncObject(ParentSyncObjectController syncObject)
        {
            // The order of checks means a missing extractor or a destroyed sync object queues
            // nothing at all.
            if (InstancingDataExtractorRuntime == null || syncObject == null)
                return;

            // Visuals that load while the filter is active are not queued. The full rebuild after
            // the filter is restored picks them up through AddSyncObjectVisualRenderers.
            if (CameraFilterLoadingWorldProgress.IsLayerFilterActive)
                return;

            var visual = syncObject.GetVisualComponent();
            if (visual == null)
                return;

            // The true argument includes renderers under inactive children, so objects that are
            // enabled later are already covered.
            var renderers = visual.GetComponentsInChildren<MeshRenderer>(true);
            if (renderers.Length == 0)
                return;

            bool addedAny = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (renderer == null || ShouldSkipGpuInstancingRenderer(renderer))
                    continue;

                // HashSet.Add returns false for a renderer that is already queued. Repeated
                // OnVisualLoaded calls for the same object add it only once, until a flush clears
                // the set.
                if (_pendingSyncGpuInstancingRendererSet.Add(renderer) == false)
                    continue;

                _pendingSyncGpuInstancingRenderers.Add(renderer);
                addedAny = true;
            }

            // The flush is fire-and-forget. Its flag blocks a second concurrent flush, and its
            // finally block re-checks the queue for renderers that arrive later.
            if (addedAny && !_syncGpuInstancingFlushScheduled)
            {
                FlushPendingSyncGpuInstancingAsync().Forget();
            }
        }

        /// <summary>
        /// Sets the flag, then waits until the end of the frame. For example, three sync objects
        /// whose visuals load in the same frame end up in one generation call instead of three.
        /// </summary>
        private async UniTask FlushPendingSyncGpuInstancingAsync()
        {
            _syncGpuInstancingFlushScheduled = true;

            try
            {
                // 連続で来る SyncObject 生成を 1 回にまとめる。
                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

                // If the filter became active during the wait, the batch is dropped. The full
                // rebuild after the filter is restored covers these renderers.
                if (CameraFilterLoadingWorldProgress.IsLayerFilterActive)
                {
                    ClearPendingGpuInstancingRenderers();
                    return;
                }

                if (_pendingSyncGpuInstancingRenderers.Count == 0)
                    return;

                // The array is a snapshot, and both collections are cleared before the await.
                // Renderers queued while generation runs go into the next batch rather than being
                // lost or built twice.
                var renderers = _pendingSyncGpuInstancingRenderers.ToArray();
                _pendingSyncGpuInstancingRenderers.Clear();
                _pendingSyncGpuInstancingRendererSet.Clear();

                // This call gets no cancellation token. An additive batch is not aborted by a full
                // rebuild, but it still waits its turn on the build lock.
                await GenerateGpuInstancingForRenderersAsync(renderers, clearExistingData: false, cancellationToken: CancellationToken.None);
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"[EnvironmentManager] Add sync GPU instancing failed: {ex.Message}");
            }
            finally
            {
                // If renderers arrived while this batch was building and the filter is not active,
                // another flush starts right away. If the filter is active they stay queued until
                // the next queue call or a clear.
                _syncGpuInstancingFlushScheduled = false;

                if (_pendingSyncGpuInstancingRenderers.Count > 0 && !CameraFilterLoadingWorldProgress.IsLayerFilterActive)
                    FlushPendingSyncGpuInstancingAsync().Forget();
            }
        }

        /// <summary>
        /// Additive pass for local objects only, run once after all component setup is done.
        /// Existing instancing data is kept.
        /// </summary>
        private async UniTask GenerateGpuInstancingForLocalObjectsAsync()
        {
            try
            {
                if (InstancingDataExtractorRuntime == null)
                    return;

                if (CameraFilterLoadingWorldProgress.IsLayerFilterActive)
                    return;

                var renderers = new List<MeshRenderer>(128);
                var seen = new HashSet<MeshRenderer>();
                AddLocalObjectRenderers(renderers, seen);

                if (renderers.Count == 0)
                    return;

                await GenerateGpuInstancingForRenderersAsync(renderers.ToArray(), clearExistingData: false, cancellationToken: CancellationToken.None);
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"[EnvironmentManager] Add local object GPU instancing failed: {ex.Message}");
            }
        }

        /// <summary>
        /// One shared seen set across all three sources, so a renderer reachable from more than one
        /// source is listed once. The order is scene, then local objects, then sync visuals.
        /// </summary>
        private MeshRenderer[] CollectGpuInstancingRenderers()
        {
            var renderers = new List<MeshRenderer>(256);
            var seen = new HashSet<MeshRenderer>();

            AddCurrentEnvironmentSceneRenderers(renderers, seen);
            AddLocalObjectRenderers(renderers, seen);
            AddSyncObjectVisualRenderers(renderers, seen);

            return renderers.ToArray();
        }

        private void AddCurrentEnvironmentSceneRenderers(List<MeshRenderer> renderers, HashSet<MeshRenderer> seen)
        {
            // An invalid or unloaded handle, such as before the first switch or on a server after
            // ClearCurrent, adds nothing.
            var scene = _sceneLifecycle.CurrentSceneHandle;
            if (!scene.IsValid() || !scene.isLoaded)
                return;

            foreach (var root in scene.GetRootGameObjects())
            {
                AddRenderers(root.GetComponentsInChildren<MeshRenderer>(true), renderers, seen);
            }
        }

        /// <summary>
        /// Local object renderers are taken only if at least one direct child of the parent lacks a
        /// GrabbableComponentController. In that case every renderer under the parent is added,
        /// grabbable ones included. For example, with three children all grabbable nothing is
        /// added, and with one non-grabbable child all three children's renderers go through
        /// AddRenderers.
        /// </summary>
        private void AddLocalObjectRenderers(List<MeshRenderer> renderers, HashSet<MeshRenderer> seen)
        {
            var localObjectManager = FindAnyObjectByType<LocalObjectManager>();
            if (localObjectManager == null || localObjectManager.LocalObjectsParent == null)
                return;

            var hasNonGrabbableLocalObject = false;
            for (int i = 0; i < localObjectManager.LocalObjectsParent.childCount; i++)
            {
                var child = localObjectManager.LocalObjectsParent.GetChild(i);
                if (!child.TryGetComponent(out GrabbableComponentController _))
                {
                    hasNonGrabbableLocalObject = true;
                    break;
                }
            }

            if (!hasNonGrabbableLocalObject)
                return;

            AddRenderers(localObjectManager.LocalObjectsParent.GetComponentsInChildren<MeshRenderer>(true), renderers, seen);
        }

        private void AddSyncObjectVisualRenderers(List<MeshRenderer> renderers, HashSet<MeshRenderer> seen)
        {
            // The true argument includes inactive sync objects. Destroyed entries are skipped by
            // the null check below.
            var syncObjects = FindObjectsOfType<ParentSyncObjectController>(true);
            foreach (var syncObject in syncObjects)
            {
                if (syncObject == null)
                    continue;

                var visual = syncObject.GetVisualComponent();
                if (visual == null)
                    continue;

                AddRenderers(visual.GetComponentsInChildren<MeshRenderer>(true), renderers, seen);
            }
        }

        /// <summary>
        /// The order of checks matters. A renderer is marked seen before the skip test, so a
        /// skipped renderer is not tested again when it appears under another source in the same
        /// collection.
        /// </summary>
        private static void AddRenderers(IEnumerable<MeshRenderer> source, List<MeshRenderer> renderers, HashSet<MeshRenderer> seen)
        {
            foreach (var renderer in source)
            {
                if (renderer == null)
                    continue;

                if (!seen.Add(renderer))
                    continue;

                if (ShouldSkipGpuInstancingRenderer(renderer))
                    continue;

                renderers.Add(renderer);
            }
        }

        /// <summary>
        /// A renderer is excluded when it or any ancestor has a GPUInstancingIgnore component,
        /// inactive ones included, or when any transform from the renderer up to the root sits on
        /// one of the player layers.
        /// </summary>
        private static bool ShouldSkipGpuInstancingRenderer(MeshRenderer renderer)
        {
            if (renderer != null && renderer.GetComponentInParent<GPUInstancingIgnore>(true) != null)
                return true;

            // A null renderer reaches this point with a null start, so the walk is skipped and the
            // method returns false.
            var current = renderer != null ? renderer.transform : null;
            while (current != null)
            {
                if (IsPlayerLayer(current.gameObject.layer))
                    return true;

                current = current.parent;
            }

            return false;
        }

        /// <summary>
        /// Single entry point for every build. All three callers go through here, so the semaphore
        /// serializes full and additive generation alike.
        /// </summary>
        private async UniTask GenerateGpuInstancingForRenderersAsync(MeshRenderer[] renderers, bool clearExistingData, CancellationToken cancellationToken)
        {
            // Empty or null input returns before the lock is taken.
            if (InstancingDataExtractorRuntime == null || renderers == null || renderers.Length == 0)
                return;

            // WaitAsync sits outside the try block, so a cancellation while waiting throws without
            // ever reaching the Release in finally. Release runs only once the slot was actually
            // acquired.
            await _gpuInstancingBuildLock.WaitAsync(cancellationToken);

            try
            {
                // A rebuild that was cancelled while it waited for the lock stops here, before it
                // clears any data.
                cancellationToken.ThrowIfCancellationRequested();

                // Options are applied before every build, so the lightmapped flag always matches
                // the inspector value.
                ConfigureGpuInstancingOptions();

                // Use clearExistingData=false only for local/local sync additive generation.
                if (clearExistingData)
                    InstancingDataExtractorRuntime.ClearInstancingData();

                // The check after this await throws for a cancelled rebuild, but data the
                // extractor already wrote stays in place. The next rebuild clears it.
                await InstancingDataExtractorRuntime.GenerateInstancingDataAsync(renderers);

                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                _gpuInstancingBuildLock.Release();
            }
        }

        /// <summary>
        /// LayerMask.NameToLayer returns -1 for a layer name that is not defined, and a GameObject
        /// layer is always 0 to 31. A missing layer name therefore never matches.
        /// </summary>
        private static bool IsPlayerLayer(int layer)
        {
            return layer == LayerMask.NameToLayer("Player")
                   || layer == LayerMask.NameToLayer("LocalPlayer")
                   || layer == LayerMask.NameToLayer("PlayerHand")
                   || layer == LayerMask.NameToLayer("PlayerNameTag");
        }

        /// <summary>
        /// Also resets the flush flag. A flush that is still running will reset it again in its own
        /// finally block.
        /// </summary>
        private void ClearPendingGpuInstancingRenderers()
        {
            _pendingSyncGpuInstancingRenderers.Clear();
            _pendingSyncGpuInstancingRendererSet.Clear();
            _syncGpuInstancingFlushScheduled = false;
        }

        /// <summary>
        /// Rebuilds every proxy from the environment scene, local objects and sync visuals. It does
        /// nothing when runtime proxies are disabled.
        /// </summary>
        private void RebuildColliderProxiesForCurrentEnvironment()
        {
            var runtime = EnsureColliderProxyRuntime();
            if (runtime == null)
                return;

            runtime.RebuildFromRoots(CollectColliderProxyRoots());
        }

        /// <summary>
        /// Adds proxies for one sync object's visual after a one-frame delay. The object is checked
        /// for null again after the yield, because Unity objects destroyed in the meantime compare
        /// equal to null.
        /// </summary>
        private async UniTask AddColliderProxiesForSyncObjectAsync(ParentSyncObjectController syncObject)
        {
            if (!_enableRuntimeColliderProxies || syncObject == null)
                return;

            // Spawned callback / OnVisualLoaded 周辺で同一フレームの Transform を読むとズレる場合があるため遅延する。
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

            if (syncObject == null)
                return;

            var visual = syncObject.GetVisualComponent();
            if (visual == null)
                return;

            var runtime = EnsureColliderProxyRuntime();
            if (runtime == null)
                return;

            runtime.AddFromRoot(visual.gameObject);
        }

        /// <summary>
        /// Adds proxies for the whole local object parent. It does nothing when proxies are
        /// disabled or when there is no LocalObjectManager or parent.
        /// </summary>
        private void AddColliderProxiesForLocalObjects()
        {
            var runtime = EnsureColliderProxyRuntime();
            if (runtime == null)
                return;

            var localObjectManager = FindAnyObjectByType<LocalObjectManager>();
            if (localObjectManager == null || localObjectManager.LocalObjectsParent == null)
                return;

            runtime.AddFromRoot(localObjectManager.LocalObjectsParent.gameObject);
        }

        /// <summary>
        /// Lazy iterator. The scene roots, the LocalObjectManager lookup and the sync object search
        /// all run while RebuildFromRoots enumerates it, in that order.
        /// </summary>
        private IEnumerable<GameObject> CollectColliderProxyRoots()
        {
            var currentScene = _sceneLifecycle.CurrentSceneHandle;
            if (currentScene.IsValid() && currentScene.isLoaded)
            {
                foreach (var root in currentScene.GetRootGameObjects())
                {
                    yield return root;
                }
            }

            var localObjectManager = FindAnyObjectByType<LocalObjectManager>();
            if (localObjectManager != null && localObjectManager.LocalObjectsParent != null)
            {
                yield return localObjectManager.LocalObjectsParent.gameObject;
            }

            var syncObjects = FindObjectsOfType<ParentSyncObjectController>(true);
            foreach (var syncObject in syncObjects)
            {
                if (syncObject == null)
                    continue;

                var visual = syncObject.GetVisualComponent();
                if (visual != null)
                {
                    yield return visual.gameObject;
                }
            }
        }

        /// <summary>
        /// Returns null when proxies are disabled. Otherwise the runtime is resolved once: a child
        /// with this name is reused if it exists, and created if not.
        /// </summary>
        private EnvironmentColliderProxyRuntime EnsureColliderProxyRuntime()
        {
            if (!_enableRuntimeColliderProxies)
                return null;

            if (_colliderProxyRuntime != null)
                return _colliderProxyRuntime;

            var child = transform.Find("[Environment] Collider Proxies");
            var go = child != null ? child.gameObject : new GameObject("[Environment] Collider Proxies");
            // worldPositionStays is false, so the proxy root takes this transform as its local
            // origin.
            go.transform.SetParent(transform, false);

            // A reused child may already carry the component. It is added only if it is missing.
            _colliderProxyRuntime = go.GetComponent<EnvironmentColliderProxyRuntime>();
            if (_colliderProxyRuntime == null)
                _colliderProxyRuntime = go.AddComponent<EnvironmentColliderProxyRuntime>();

            return _colliderProxyRuntime;
        }

        private void ClearColliderProxies()
        {
            _colliderProxyRuntime?.Clear();
        }

        /// <summary>
        /// Mirrors OnEnable. It unsubscribes, drops both coordinators, clears the pending renderer
        /// queue and the proxies, resets all environment state, and unloads the loading scene if it
        /// is still loaded.
        /// </summary>
        private void OnDisable()
        {
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "OnDisableStart", null, this);
            LayoutModelLoader.OnLoaded -= Initializes;
            ProcessingManagerForComponent.OnAllComponentSetupDone -= OnAllComponentSetupDone;
            ParentSyncObjectController.OnVisualLoaded -= OnSyncObjectVisualLoaded;
            CameraFilterLoadingWorldProgress.OnLayerFilterRestored -= OnLoadingLayerFilterRestored;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            ClientRunner.OnServerChanged -= OnListenerServerChanged;
            _stageLightTimelineCoordinator = null;
            _stageLightMusicSyncCoordinator?.Dispose();
            _stageLightMusicSyncCoordinator = null;
            ClearPendingStageLightTimeline();
            ClearPendingGpuInstancingRenderers();
            ClearColliderProxies();
            ResetData();

            // GetSceneByName returns an invalid scene when nothing with that name is loaded, so
            // the unload runs only for a loaded loading scene.
            var loadingScene = SceneManager.GetSceneByName("5_LOADING");
            if (loadingScene.IsValid() && loadingScene.isLoaded)
            {
                SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "OnDisableUnloadLoadingScene", $"scene={loadingScene.name}", this);
                SceneManager.UnloadSceneAsync(loadingScene);
            }
        }

        /// <summary>
        /// Returns the manager to its pre-layout state. Children are destroyed, the table is
        /// emptied, the flags and the switch state are reset, and the current environment is shut
        /// down.
        /// </summary>
        private void ResetData()
        {
            ClearPendingStageLightTimeline();
            ClearColliderProxies();
            // 子ObjectをDestroy
            foreach (Transform child in transform)
            {
                if (child != null)
                    Destroy(child.gameObject);
            }

            _environments.Clear();
            _currentEnvironmentInitializeCompleted = false;
            _componentSetupGpuInstancingGenerated = false;
            // Resetting the switch state makes callbacks from any download still in flight count
            // as stale when they arrive.
            _sceneLifecycle.ResetSwitch();

            // 現在のEnvironmentを破棄
            if (_currentEnvironment == null)
                return;

            // Waits synchronously for ShutdownAsync to finish, because ResetData is called from
            // non-async code such as OnDisable and Initializes.
            _currentEnvironment.EnvironmentController.ShutdownAsync(null).GetAwaiter().GetResult();

            var component = _currentEnvironment as Component;
            // The environment object is a child of this transform, so the loop above has usually
            // already scheduled it. Calling Destroy again on it here is harmless.
            if (component != null && component.gameObject != null)
                Destroy(component.gameObject);

            _currentEnvironment = null;
        }

        /// <summary>
        /// Handler for the layout loaded event. The log line tolerates a null layout, but the loop
        /// requires roomLayoutData and its Environments to be non-null.
        /// </summary>
        private void Initializes(RoomLayoutData roomLayoutData)
        {
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "LayoutLoadedInitializeStart", $"environments={roomLayoutData?.Environments?.Count ?? 0}", this);
            ResetData();

            foreach (var env in roomLayoutData.Environments)
            {
                // The indexer overwrites, so the last environment with a given Id wins.
                _environments[env.Id] = env;
            }
            
            CreateEnvironment();
            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "LayoutLoadedInitializeDone", $"environments={_environments.Count}", this);
        }


        /// <summary>
        /// Picks the first entry with IsDefault in dictionary enumeration order. With no default it
        /// does nothing. It then discards all instancing and proxy state of the previous scene
        /// before starting the switch.
        /// </summary>
        public void CreateEnvironment()
        {
            var defaultEnv = _environments.Values.FirstOrDefault(env => env.IsDefault);

            if (defaultEnv == null)
            {
                SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "CreateEnvironmentSkippedNoDefault", $"environments={_environments.Count}", this);
                return;
            }

            SceneTransitionFlowLogger.Log(nameof(EnvironmentManager), "CreateDefaultEnvironment", $"environment={defaultEnv.Id} scene={defaultEnv.Scene?.key ?? "<null>"}", this);
            _componentSetupGpuInstancingGenerated = false;
            _instancingCts?.Cancel();
            _instancingCts?.Dispose();
            _instancingCts = null;
            ClearPendingGpuInstancingRenderers();
            ClearColliderProxies();
            InstancingDataExtractorRuntime?.ClearInstancingData();
            // SwitchToEnvironment returns UniTaskVoid and is not awaited. The switch keeps running
            // after this method returns.
            SwitchToEnvironment(defaultEnv.Id);
        }

        /// <summary>
        /// Removes only the data. A switch already in flight to this id fails later at the lookup
        /// in OnSceneDownloaded.
        /// </summary>
        public void RemoveEnvironment(string environmentId)
        {
            _environments.Remove(environmentId);
        }

        /// <summary>
        /// Starts a switch. The id is validated, the lifecycle may skip the request, otherwise a
        /// new generation is begun and the scene download is requested. Every later step is checked
        /// against that generation.
        /// </summary>
        public async UniTaskVoid SwitchToEnvironment(string environmentId)
        {
            SceneTransitionFlowLogger.Log(
                "EnvironmentSwitch",
                "SwitchRequest",
                $"environment={environmentId ?? "<null>"} current={_sceneLifecycle.CurrentEnvironmentId ?? "<none>"} requested={_sceneLifecycle.RequestedEnvironmentId ?? "<none>"} initCompleted={_currentEnvironmentInitializeCompleted}",
                this);

            // A null id or an unknown id is rejected without touching any state.
            if (environmentId == null || !_environments.TryGetValue(environmentId, out var newEnvironmentData))
            {
                SceneTransitionFlowLogger.Log(
                    "EnvironmentSwitch",
                    "SwitchRejectedMissingEnvironment",
                    $"environment={environmentId ?? "<null>"} environments={_environments.Count}",
                    this);
                return;
            }

            // The lifecycle decides from the id and from whether initialization completed. When it
            // says skip, no state changes and no download starts.
            if (_sceneLifecycle.ShouldSkipSwitch(environmentId, _currentEnvironmentInitializeCompleted))
            {
                SceneTransitionFlowLogger.Log(
                    "EnvironmentSwitch",
                    "SwitchSkippedAlreadyCurrentOrInFlight",
                    $"environment={environmentId} current={_sceneLifecycle.CurrentEnvironmentId ?? "<none>"} requested={_sceneLifecycle.RequestedEnvironmentId ?? "<none>"} initCompleted={_currentEnvironmentInitializeCompleted}",
                    this);
                return;
            }

            // Locomotion is set as soon as the switch begins, before the scene has loaded.
            CurrentLocomotion = newEnvironmentData.DefaultLocomotion;
            _componentSetupGpuInstancingGenerated = false;
            var sceneKeyName = newEnvironmentData.Scene.key;
            var sceneVersion = newEnvironmentData.Scene.version;
            // The returned generation is captured by both download callbacks. Any later
            // BeginSwitch makes these callbacks count as stale.
            var switchGeneration = _sceneLifecycle.BeginSwitch(environmentId, sceneKeyName);
            _currentEnvironmentInitializeCompleted = false;
            SceneTransitionFlowLogger.Log(
                "EnvironmentSwitch",
                "SwitchBegin",
                $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName} sceneVersion={sceneVersion}",
                this);

            LogHelper.LogWarning($"[EnvironmentManager] Switch requested. generation=[{switchGeneration}] environment=[{environmentId}] scene=[{sceneKeyName}]");

            _processingManagerForComponent.UpdateStatus(sceneKeyName, environmentId, WorldObjectStatus.Downloading);
            SceneTransitionFlowLogger.Log("EnvironmentSwitch", "SceneDownloadRequest", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}", this);
            // The success and failure callbacks each carry the generation, environment id and
            // scene key, so each can check whether it is still the current switch.
            await _processingManager.DownloadSceneAddressable
                (sceneVersion, sceneKeyName, LoadSceneMode.Additive, (scene, id) =>
                {
                    OnSceneDownloaded(scene, environmentId, sceneKeyName, switchGeneration);
                }, () =>
                {
                    OnSceneDownloadFailed(environmentId, sceneKeyName, switchGeneration);
                });
        }

        /// <summary>
        /// async void callback. Its whole body runs inside a try block, so any exception is turned
        /// into a switch failure for this generation instead of escaping.
        /// </summary>
        private async void OnSceneDownloaded(SceneInstance scene, string environmentId, string sceneKeyName, int switchGeneration)
        {
            // Set while an environment exists that has not finished InitializeAsync. The catch
            // block uses it to keep that environment from being reported as ready.
            Environment uninitializedEnvironment = null;
            try
            {
                // The rest of the method uses SceneManager and creates GameObjects, which must
                // happen on the main thread.
                await UniTask.SwitchToMainThread();

                SceneTransitionFlowLogger.Log(
                    "EnvironmentSwitch",
                    "SceneDownloadedCallback",
                    $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName} sceneValid={scene.Scene.IsValid()} sceneName={scene.Scene.name}",
                    this);

                // An invalid scene is handled through the normal failure path, which itself
                // ignores the failure if the switch is already stale.
                if (!scene.Scene.IsValid())
                {
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "SceneDownloadedInvalid", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}", this);
                    LogHelper.LogError($"[LightingDebug] Downloaded scene is invalid. key=[{sceneKeyName}]");
                    OnSceneDownloadFailed(environmentId, sceneKeyName, switchGeneration);
                    return;
                }

                // A newer switch has started. The scene that was just downloaded is unloaded, and
                // the current environment is left alone.
                if (!_sceneLifecycle.IsCurrentSwitch(switchGeneration, environmentId))
                {
                    SceneTransitionFlowLogger.Log(
                        "EnvironmentSwitch",
                        "SceneDownloadedIgnoredStale",
                        $"generation={switchGeneration} activeGeneration={_sceneLifecycle.Generation} environment={environmentId} requested={_sceneLifecycle.RequestedEnvironmentId ?? "<none>"} sceneKey={sceneKeyName}",
                        this);
                    LogHelper.LogWarning($"Ignore stale environment scene callback. requested=[{environmentId}] current=[{_sceneLifecycle.RequestedEnvironmentId}] scene=[{sceneKeyName}] generation=[{switchGeneration}] activeGeneration=[{_sceneLifecycle.Generation}]");
                    await _sceneLifecycle.UnloadSceneAsync(scene.Scene);
                    return;
                }

                // The environment was removed from the table while its download ran.
                if (!_environments.TryGetValue(environmentId, out var selectedEnvironment))
                {
                    SceneTransitionFlowLogger.Log(
                        "EnvironmentSwitch",
                        "SceneDownloadedMissingEnvironmentData",
                        $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}",
                        this);
                    LogHelper.LogError($"Environment data not found after scene download. environment=[{environmentId}] scene=[{sceneKeyName}]");
                    await _sceneLifecycle.UnloadSceneAsync(scene.Scene);
                    OnSceneDownloadFailed(environmentId, sceneKeyName, switchGeneration);
                    return;
                }

                // Returns false when a newer switch began during one of the shutdown awaits. The
                // freshly downloaded scene is then unloaded so it does not stay loaded as an
                // orphan.
                if (!await ShutdownCurrentEnvironmentAsync(switchGeneration, environmentId))
                {
                    SceneTransitionFlowLogger.Log(
                        "EnvironmentSwitch",
                        "SceneDownloadedAbortAfterShutdownStale",
                        $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}",
                        this);
                    await _sceneLifecycle.UnloadSceneAsync(scene.Scene);
                    return;
                }

                // Makes the downloaded scene the active scene once the old one has been unloaded.
                SceneManager.SetActiveScene(scene.Scene);
                SceneTransitionFlowLogger.Log(
                    "EnvironmentSwitch",
                    "ActiveSceneSet",
                    $"generation={switchGeneration} environment={environmentId} activeScene={SceneManager.GetActiveScene().name} sceneKey={sceneKeyName}",
                    this);

                if (_enableLightingDebugLog)
                {
                    LogHelper.LogWarning($"[LightingDebug] SetActiveScene key=[{sceneKeyName}] target=[{scene.Scene.name}] active=[{SceneManager.GetActiveScene().name}]");
                    DumpLightingState(scene.Scene, "AfterSetActiveScene", sceneKeyName);
                }

                _processingManagerForComponent.UpdateStatus(sceneKeyName, environmentId, WorldObjectStatus.SettingUp);
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "ComponentStatusSettingUp", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}", this);
                LogHelper.LogWarning("Loaded scene completed : " + scene.Scene.name);
                // Records the scene as the current one, so the next shutdown or OnDestroy unloads
                // it.
                _sceneLifecycle.MarkSceneLoaded(scene, environmentId, sceneKeyName);
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "SceneLifecycleMarkedLoaded", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}", this);

                // クライアントの場合

                if (InGameLifeTimeScope.Instance.InGamePresenter.IsServer == false)
                {
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "EnvironmentObjectCreateStart", $"generation={switchGeneration} environment={selectedEnvironment.Id}", this);
                    var go = new GameObject(selectedEnvironment.Id);
                    var environmentObject = go.AddComponent<Environment>();
                    // The environment object is parented under this manager, so ResetData's child
                    // loop also destroys it.
                    environmentObject.transform.SetParent(transform);
                    environmentObject.gameObject.AddComponent<Injector>();
                    environmentObject.Setup(selectedEnvironment);

                    // Assigned before InitializeAsync so that a newer switch's shutdown, or the
                    // catch block, can find this environment while it is still initializing.
                    _currentEnvironment = environmentObject;
                    uninitializedEnvironment = environmentObject;

                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "EnvironmentInitializeStart", $"generation={switchGeneration} environment={selectedEnvironment.Id}", this);
                    await _currentEnvironment.EnvironmentController.InitializeAsync(this, go.gameObject.transform, null);
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "EnvironmentInitializeDone", $"generation={switchGeneration} environment={selectedEnvironment.Id}", this);

                    // A newer switch started during initialization. This environment and its scene
                    // are torn down, and the flags are cleared only if the environment is still
                    // the current one.
                    if (!_sceneLifecycle.IsCurrentSwitch(switchGeneration, environmentId))
                    {
                        SceneTransitionFlowLogger.Log(
                            "EnvironmentSwitch",
                            "EnvironmentInitializeIgnoredStale",
                            $"generation={switchGeneration} activeGeneration={_sceneLifecycle.Generation} environment={environmentId} requested={_sceneLifecycle.RequestedEnvironmentId ?? "<none>"}",
                            this);
                        LogHelper.LogWarning($"Ignore stale environment initialization. requested=[{environmentId}] current=[{_sceneLifecycle.RequestedEnvironmentId}] generation=[{switchGeneration}] activeGeneration=[{_sceneLifecycle.Generation}]");
                        await CleanupStaleEnvironmentAsync(scene.Scene, environmentObject);
                        return;
                    }

                    // Readiness is marked only after the staleness check, so a stale environment
                    // is never reported as ready.
                    _currentEnvironmentInitializeCompleted = true;
                    uninitializedEnvironment = null;
                    _sceneLifecycle.CompleteSwitch();
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "SwitchComplete", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}", this);

                    var timelineCoordinator = EnsureStageLightTimelineCoordinator();
                    // Captured before OnEnvironmentReady, which may apply the pending timeline.
                    // The value tells the music sync coordinator and the embedded timeline logic
                    // whether a timeline was already waiting for this environment.
                    var hadPendingBeforeStageLightApply = timelineCoordinator.HasPendingTimeline;
                    SceneTransitionFlowLogger.Log(
                        "StageLightTimeline",
                        "EnvironmentReadyNotifyStart",
                        $"generation={switchGeneration} hadPendingBeforeStageLightApply={hadPendingBeforeStageLightApply}",
                        this);
                    timelineCoordinator.OnEnvironmentReady();

                    var musicSyncCoordinator = EnsureStageLightMusicSyncCoordinator();
                    musicSyncCoordinator.OnEnvironmentReady(hadPendingBeforeStageLightApply);

                    // The embedded timeline is tried only when nothing was pending beforehand.
                    // Otherwise the pending timeline takes priority.
                    TryApplyEmbeddedStageLightTimeline(timelineCoordinator, musicSyncCoordinator, hadPendingBeforeStageLightApply);
                    SceneTransitionFlowLogger.Log(
                        "StageLightTimeline",
                        "EnvironmentReadyNotifyDone",
                        $"generation={switchGeneration} hasPending={timelineCoordinator.HasPendingTimeline}",
                        this);

                    if (InstancingDataExtractorRuntime != null)
                    {
                        SceneTransitionFlowLogger.Log("EnvironmentSwitch", "GenerateGpuInstancingCurrentRenderersStart", $"generation={switchGeneration} environment={environmentId}", this);
                        // Full rebuild for the new scene. If the loading filter is still active
                        // this returns early, and the restore event rebuilds later.
                        await GenerateGpuInstancingForCurrentRenderersAsync();
                        SceneTransitionFlowLogger.Log("EnvironmentSwitch", "GenerateGpuInstancingCurrentRenderersDone", $"generation={switchGeneration} environment={environmentId}", this);
                    }
                }
                // サーバーの場合
                else
                {
                    // On a server no Environment object is created and the initialize flag stays
                    // false. Only the scene's non-collider objects are removed before the switch
                    // is completed.
                    ServerSceneCleaner.DestroyNonColliderObjectInScene(scene.Scene.name);
                    _sceneLifecycle.CompleteSwitch();
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "ServerSwitchComplete", $"generation={switchGeneration} environment={environmentId} scene={scene.Scene.name}", this);
                }

                SceneTransitionFlowLogger.Log("LoadingScene", "UnloadLoadingSceneFromEnvironmentManagerStart", $"generation={switchGeneration} environment={environmentId}", this);
                // Runs on both client and server, once the switch has completed.
                await ClientSceneLoader.UnloadLoadingSceneAsync();
                SceneTransitionFlowLogger.Log("LoadingScene", "UnloadLoadingSceneFromEnvironmentManagerDone", $"generation={switchGeneration} environment={environmentId}", this);
                if (_enableLightingDebugLog)
                    DumpLightingState(scene.Scene, "AfterUnloadLoadingScene", sceneKeyName);
                _processingManagerForComponent.UpdateStatus(sceneKeyName, environmentId, WorldObjectStatus.SetupDone);
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "ComponentStatusSetupDone", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName}", this);
                // Only without an EnvironmentSyncManager does this manager raise the home-load
                // event itself.
                if (_environmentSyncManager == null)
                {
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "OnUserHomeLoadDoneInvoked", $"generation={switchGeneration} environment={environmentId}", this);
                    OnUserHomeLoadDone?.Invoke();
                }
            }
            catch (Exception ex)
            {
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "SceneDownloadedException", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName} error={ex.Message}", this);
                LogHelper.LogError($"[EnvironmentManager] OnSceneDownloaded failed: {ex.Message}\n{ex.StackTrace}");
                // The failure handler may set the flag to true when a controller exists. The check
                // below corrects it, so an environment whose initialization threw is not reported
                // as ready.
                OnSceneDownloadFailed(environmentId, sceneKeyName, switchGeneration);
                // An environment whose initialization did not finish is never reported as ready.
                if (uninitializedEnvironment != null && ReferenceEquals(_currentEnvironment, uninitializedEnvironment))
                    _currentEnvironmentInitializeCompleted = false;
            }
        }

        /// <summary>
        /// Failure for the current generation only. Failures of stale switches are logged and
        /// ignored, so they cannot undo a newer switch.
        /// </summary>
        private void OnSceneDownloadFailed(string environmentId, string sceneKeyName, int switchGeneration)
        {
            if (!_sceneLifecycle.IsCurrentSwitch(switchGeneration, environmentId))
            {
                SceneTransitionFlowLogger.Log(
                    "EnvironmentSwitch",
                    "SceneDownloadFailureIgnoredStale",
                    $"generation={switchGeneration} activeGeneration={_sceneLifecycle.Generation} environment={environmentId} requested={_sceneLifecycle.RequestedEnvironmentId ?? "<none>"} sceneKey={sceneKeyName}",
                    this);
                LogHelper.LogWarning($"Ignore stale environment scene failure. requested=[{environmentId}] current=[{_sceneLifecycle.RequestedEnvironmentId}] scene=[{sceneKeyName}] generation=[{switchGeneration}] activeGeneration=[{_sceneLifecycle.Generation}]");
                return;
            }

            _sceneLifecycle.FailSwitch();
            // Readiness is recomputed from whatever environment remains. For example, if the
            // download fails before shutdown, the previous environment still has a controller and
            // stays ready; if the previous one was already shut down, the flag becomes false.
            _currentEnvironmentInitializeCompleted = _currentEnvironment?.EnvironmentController != null;
            _processingManagerForComponent.UpdateStatus(sceneKeyName, environmentId, WorldObjectStatus.Failure);
            SceneTransitionFlowLogger.Log("EnvironmentSwitch", "SceneDownloadFailed", $"generation={switchGeneration} environment={environmentId} sceneKey={sceneKeyName} current={_sceneLifecycle.CurrentEnvironmentId ?? "<none>"}", this);
            LogHelper.LogError($"[EnvironmentManager] Switch failed. Retry is allowed. environment=[{environmentId}] scene=[{sceneKeyName}] generation=[{switchGeneration}] current=[{_sceneLifecycle.CurrentEnvironmentId ?? "<none>"}]");
        }

        /// <summary>
        /// Tears down the current environment and its scene. Returns whether this switch is still
        /// current, checking after each await so a superseded switch stops before it clears state
        /// that a newer switch owns.
        /// </summary>
        private async UniTask<bool> ShutdownCurrentEnvironmentAsync(int switchGeneration, string nextEnvironmentId)
        {
            // With nothing to shut down, the only result is the staleness check.
            if (_currentEnvironment == null && !_sceneLifecycle.HasCurrentScene)
            {
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "ShutdownCurrentSkippedNoCurrent", $"generation={switchGeneration} next={nextEnvironmentId}", this);
                return _sceneLifecycle.IsCurrentSwitch(switchGeneration, nextEnvironmentId);
            }

            // Cancel GPU instancing build that might still be writing into the current environment.
            _instancingCts?.Cancel();
            // Queued sync renderers belong to the scene that is being unloaded.
            ClearPendingGpuInstancingRenderers();

            // Current Environment 配下の SyncObject 用 collider proxy は scene Unload 前に消す。
            ClearColliderProxies();

            var previousEnvironmentId = _sceneLifecycle.CurrentEnvironmentId;
            SceneTransitionFlowLogger.Log(
                "EnvironmentSwitch",
                "ShutdownCurrentStart",
                $"generation={switchGeneration} previous={previousEnvironmentId ?? "<none>"} next={nextEnvironmentId} hasCurrentEnvironment={_currentEnvironment != null} hasCurrentScene={_sceneLifecycle.HasCurrentScene}",
                this);

            LogHelper.LogWarning($"[EnvironmentManager] Shutdown current environment. previous=[{previousEnvironmentId ?? "<none>"}] next=[{nextEnvironmentId}] generation=[{switchGeneration}]");

            if (_currentEnvironment != null)
            {
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "CurrentEnvironmentShutdownStart", $"generation={switchGeneration} previous={previousEnvironmentId ?? "<none>"}", this);
                // A newer switch may begin while this await runs. The check right after it returns
                // false without destroying anything or clearing the current environment.
                await _currentEnvironment.EnvironmentController.ShutdownAsync(null);

                if (!_sceneLifecycle.IsCurrentSwitch(switchGeneration, nextEnvironmentId))
                    return false;

                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "CurrentEnvironmentShutdownDone", $"generation={switchGeneration} previous={previousEnvironmentId ?? "<none>"}", this);

                if (_currentEnvironment is Component component && component.gameObject != null)
                {
                    SceneTransitionFlowLogger.Log("EnvironmentSwitch", "CurrentEnvironmentObjectDestroyed", $"generation={switchGeneration} previous={previousEnvironmentId ?? "<none>"} object={component.gameObject.name}", this);
                    // The object is destroyed here, but the reference is cleared only at the end
                    // of the method, after the scene unload has also passed its staleness check.
                    Destroy(component.gameObject);
                }
            }

            if (_sceneLifecycle.HasCurrentScene)
            {
                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "CurrentSceneUnloadStart", $"generation={switchGeneration} previous={previousEnvironmentId ?? "<none>"}", this);
                // Unloading the previous scene can take several frames, so staleness is checked
                // again afterwards.
                await _sceneLifecycle.UnloadCurrentSceneAsync();

                if (!_sceneLifecycle.IsCurrentSwitch(switchGeneration, nextEnvironmentId))
                    return false;

                SceneTransitionFlowLogger.Log("EnvironmentSwitch", "CurrentSceneUnloadDone", $"generation={switchGeneration} previous={previousEnvironmentId ?? "<none>"}", this);
            }

            _currentEnvironment = null;
            _currentEnvironmentInitializeCompleted = false;
            // Clears the lifecycle's current scene and id, so the scene is not unloaded a second
            // time.
            _sceneLifecycle.ClearCurrent();
            SceneTransitionFlowLogger.Log("EnvironmentSwitch", "ShutdownCurrentDone", $"generation={switchGeneration} next={nextEnvironmentId}", this);

            return true;
        }

        /// <summary>
        /// Undoes an environment that finished initializing after its switch became stale.
        /// Current-environment state is cleared only if this environment is still the current one,
        /// then the object is destroyed and its scene unloaded.
        /// </summary>
        private async UniTask CleanupStaleEnvironmentAsync(Scene staleScene, Environment staleEnvironment)
        {
            if (staleEnvironment != null)
            {
                await staleEnvironment.EnvironmentController.ShutdownAsync(null);

                if (ReferenceEquals(_currentEnvironment, staleEnvironment))
                {
                    _currentEnvironment = null;
                    _currentEnvironmentInitializeCompleted = false;
                    _sceneLifecycle.ClearCurrent();
                }

                Destroy(staleEnvironment.gameObject);
            }

            await _sceneLifecycle.UnloadSceneAsync(staleScene);
        }

        /// <summary>
        /// An assigned sync manager stops this class from raising OnUserHomeLoadDone after a
        /// switch.
        /// </summary>
        public void SetSyncManager(EnvironmentSyncManager environmentSyncManager)
        {
            _environmentSyncManager = environmentSyncManager;
        }

        #endregion

        #region Method - Stage Light Timeline Public API

        /// <summary>
        /// StageLightTimelineCoordinator が timeline 保留可能な状態かを返す readonly flag。
        /// </summary>
        public bool IsStageLightTimelineTargetReady => EnsureStageLightTimelineCoordinator().IsStageLightTimelineTargetReady;

        /// <summary>
        /// VolumetricLight runtime control 用の layout が current environment に利用可能かを返す readonly flag。
        /// </summary>
        public bool HasStageLightRuntimeLayout => EnsureStageLightTimelineCoordinator().HasStageLightRuntimeLayout;

        /// <summary>
        /// StageLight Timeline が現在対象にしている current environment id。
        /// </summary>
        public string CurrentStageLightEnvironmentId => EnsureStageLightTimelineCoordinator().CurrentStageLightEnvironmentId;

        /// <summary>
        /// StageLight Editor が作った VLB control JSON を runtime timeline として受け取る境界。
        /// </summary>
        public bool SetStageLightTimeline(string timelineJson, float startTimeSec, string sourceId = null)
        {
            // Each public stage light entry point goes through the lazily created coordinator, so
            // it can be called before any environment exists.
            return EnsureStageLightTimelineCoordinator().SetStageLightTimeline(timelineJson, startTimeSec, sourceId);
        }

        public bool SetStageLightTimeline(StageLightPreparedTimeline preparedTimeline, float startTimeSec, string sourceId = null)
        {
            return EnsureStageLightTimelineCoordinator().SetStageLightTimeline(preparedTimeline, startTimeSec, sourceId);
        }

        public bool SetTimeline(string timelineJson, float startTimeSec, string sourceId = null)
        {
            // Same behavior as SetStageLightTimeline with a JSON string.
            return SetStageLightTimeline(timelineJson, startTimeSec, sourceId);
        }

        [ContextMenu("SetStageLightTimeline Test")]
        public void SetTimelineTestContextMenu()
        {
            // Inspector context menu wrapper. The boolean result is dropped.
            SetTimelineTest();
        }

        /// <summary>
        /// Test path: the inspector JSON is required to be non-blank, the source id falls back to
        /// the asset name, and the start time is clamped. For example, a value of -2.5 is sent as
        /// 0.
        /// </summary>
        public bool SetTimelineTest()
        {
            if (timelineJson == null || string.IsNullOrWhiteSpace(timelineJson.text))
            {
                LogHelper.LogWarning("[STAGE_LIGHT_SYSTEM_RUNTIME] SetTimeline test rejected: timelineJson is empty.");
                return false;
            }

            var sourceId = string.IsNullOrWhiteSpace(timelineTestSourceId)
                ? timelineJson.name
                : timelineTestSourceId.Trim();

            var result = SetStageLightTimeline(timelineJson.text, Mathf.Max(0f, timelineTestStartTimeSec), sourceId);
            LogHelper.LogWarning(
                "[STAGE_LIGHT_SYSTEM_RUNTIME] SetTimeline test " +
                $"result={result} source={sourceId} startTime={Mathf.Max(0f, timelineTestStartTimeSec):F3}");
            return result;
        }

        [ContextMenu("StopStageLightTimeline")]
        public void StopStageLightTimeline()
        {
            // Pending music sync work is invalidated first, so it cannot re-apply a timeline after
            // the stop.
            _stageLightMusicSyncCoordinator?.InvalidatePendingTimeline();
            EnsureStageLightTimelineCoordinator().StopStageLightTimeline();
        }

        #endregion

        #region Method - Stage Light Timeline Lifecycle

        /// <summary>
        /// Environment lifecycle で古くなった StageLight pending timeline を破棄する。
        /// </summary>
        private void ClearPendingStageLightTimeline()
        {
            // Does nothing when the coordinator has not been created or has already been dropped.
            _stageLightTimelineCoordinator?.InvalidatePendingTimeline();
        }

        /// <summary>
        /// Queues the environment's embedded timeline only when nothing outranks it: no timeline
        /// was pending before ready, none is pending now, and the music sync coordinator has no
        /// pending timeline and no current network song. Returns true only when a prepare was
        /// queued.
        /// </summary>
        private bool TryApplyEmbeddedStageLightTimeline(
            StageLightTimelineCoordinator timelineCoordinator,
            StageLightMusicSyncCoordinator musicSyncCoordinator,
            bool hadPendingBeforeEnvironmentReady)
        {
            if (hadPendingBeforeEnvironmentReady)
                return false;

            if (timelineCoordinator == null || timelineCoordinator.HasPendingTimeline)
                return false;

            if (musicSyncCoordinator?.HasPendingTimeline == true || musicSyncCoordinator?.HasCurrentNetworkSong == true)
                return false;

            // Requires a current environment whose data holds stage light runtime data with a
            // timeline JSON. A server has no current environment, so this returns false there.
            var stageLightData = _currentEnvironment?.EnvironmentData?.stageLightSystemRuntimeData;
            if (stageLightData == null
                || !stageLightData.TryGetTimelineJson(out var json, out var sourceId))
            {
                return false;
            }

            // Blank source ids fall back to a fixed label. Other ids are trimmed.
            var timelineSourceId = string.IsNullOrWhiteSpace(sourceId)
                ? "embedded_stage_light_timeline"
                : sourceId.Trim();
            var environmentId = _currentEnvironment?.EnvironmentData?.Id;
            // Incremented before being captured, so a newer request always makes the older
            // prepare's captured version differ.
            var requestVersion = ++_embeddedStageLightTimelineRequestVersion;
            var environmentGeneration = _sceneLifecycle.Generation;

            PrepareAndApplyEmbeddedStageLightTimelineAsync(
                json,
                timelineSourceId,
                environmentId,
                environmentGeneration,
                requestVersion,
                timelineCoordinator,
                musicSyncCoordinator).Forget();

            LogHelper.LogWarning(
                $"[STAGE_LIGHT_SYSTEM_RUNTIME] Embedded stage light timeline prepare queued environment={environmentId ?? "<null>"} " +
                $"source={timelineSourceId} jsonLen={json.Length}");

            return true;
        }

        /// <summary>
        /// Parses the JSON on a worker thread, then applies the result only if the request, the
        /// generation and the environment id all still match and nothing of higher priority has
        /// appeared meanwhile.
        /// </summary>
        private async UniTaskVoid PrepareAndApplyEmbeddedStageLightTimelineAsync(
            string timelineJson,
            string timelineSourceId,
            string environmentId,
            int environmentGeneration,
            int requestVersion,
            StageLightTimelineCoordinator timelineCoordinator,
            StageLightMusicSyncCoordinator musicSyncCoordinator)
        {
            StageLightPreparedTimeline preparedTimeline = null;
            var prepareStopwatch = Stopwatch.StartNew();

            try
            {
                preparedTimeline = await Task.Run(() =>
                {
                    // The return value is ignored. A failed parse leaves prepared null, which the
                    // check below rejects.
                    StageLightTimelineCache.TryPrepareFromJson(timelineJson, out var prepared);
                    return prepared;
                });
            }
            catch (Exception ex)
            {
                LogHelper.LogError(
                    "[STAGE_LIGHT_SYSTEM_RUNTIME] Embedded stage light timeline prepare failed. " +
                    $"environment={environmentId ?? "<null>"} source={timelineSourceId} error={ex}");
                return;
            }
            finally
            {
                // Prepared コピー後は大きい文字列を保持しない。
                timelineJson = null;
                // The stopwatch covers only the worker-thread prepare, and its time goes into the
                // apply log.
                prepareStopwatch.Stop();
            }

            if (preparedTimeline == null)
            {
                LogHelper.LogWarning(
                    "[STAGE_LIGHT_SYSTEM_RUNTIME] Embedded stage light timeline rejected: parse failed. " +
                    $"environment={environmentId ?? "<null>"} source={timelineSourceId}");
                return;
            }

            // Three staleness checks. For example, if the environment switched from A to B during
            // parsing, the generation no longer matches and the result is dropped. If a second
            // embedded request was queued in the meantime, the version no longer matches.
            if (requestVersion != _embeddedStageLightTimelineRequestVersion
                || environmentGeneration != _sceneLifecycle.Generation
                || !string.Equals(environmentId, _currentEnvironment?.EnvironmentData?.Id, StringComparison.Ordinal))
            {
                LogHelper.LogWarning(
                    "[STAGE_LIGHT_SYSTEM_RUNTIME] Embedded stage light timeline ignored stale prepare. " +
                    $"environment={environmentId ?? "<null>"} current={_currentEnvironment?.EnvironmentData?.Id ?? "<null>"} " +
                    $"source={timelineSourceId} generation={environmentGeneration}/{_sceneLifecycle.Generation}");
                return;
            }

            // Priority is checked again, because a network timeline or song may have arrived while
            // parsing ran.
            if (timelineCoordinator == null
                || timelineCoordinator.HasPendingTimeline
                || (musicSyncCoordinator?.HasPendingTimeline ?? false)
                || (musicSyncCoordinator?.HasCurrentNetworkSong ?? false))
            {
                LogHelper.LogWarning(
                    "[STAGE_LIGHT_SYSTEM_RUNTIME] Embedded stage light timeline skipped after prepare: higher priority timeline pending. " +
                    $"environment={environmentId ?? "<null>"} source={timelineSourceId}");
                return;
            }

            // Embedded timelines always start at time zero.
            var result = timelineCoordinator.SetStageLightTimeline(preparedTimeline, 0f, timelineSourceId);
            LogHelper.LogWarning(
                "[STAGE_LIGHT_SYSTEM_RUNTIME] Embedded stage light timeline " +
                $"apply result={result} environment={environmentId ?? "<null>"} " +
                $"source={timelineSourceId} offThreadPrepare={prepareStopwatch.Elapsed.TotalMilliseconds:F1}ms " +
                $"cues={preparedTimeline.Cues.Count} shaderCues={preparedTimeline.ShaderCues.Count} " +
                $"jsonLen={preparedTimeline.JsonLength}");
        }

        /// <summary>
        /// Built with the timeline coordinator, a lazy playlist accessor, the embedded retry
        /// callback and the music playback setter. Building it also builds the timeline coordinator
        /// if it does not exist yet.
        /// </summary>
        private StageLightMusicSyncCoordinator EnsureStageLightMusicSyncCoordinator()
        {
            if (_stageLightMusicSyncCoordinator == null)
            {
                _stageLightMusicSyncCoordinator = new StageLightMusicSyncCoordinator(
                    EnsureStageLightTimelineCoordinator(),
                    () => _playlistDataStorage,
                    TryApplyEmbeddedStageLightTimelineAfterInitialNetworkState,
                    ApplyEnvironmentMusicPlaybackState);
            }

            return _stageLightMusicSyncCoordinator;
        }

        /// <summary>
        /// Does nothing when there is no current environment or controller.
        /// </summary>
        private void ApplyEnvironmentMusicPlaybackState(bool isPlaying)
        {
            _currentEnvironment?.EnvironmentController?.SetMusicPlaybackState(isPlaying);
        }

        /// <summary>
        /// Callback for the music sync coordinator once the initial network state is known. It
        /// retries the embedded timeline as if nothing had been pending, but only after the
        /// environment has finished initializing.
        /// </summary>
        private void TryApplyEmbeddedStageLightTimelineAfterInitialNetworkState()
        {
            if (!_currentEnvironmentInitializeCompleted)
                return;

            var timelineCoordinator = EnsureStageLightTimelineCoordinator();
            var musicSyncCoordinator = EnsureStageLightMusicSyncCoordinator();

            TryApplyEmbeddedStageLightTimeline(
                timelineCoordinator,
                musicSyncCoordinator,
                hadPendingBeforeEnvironmentReady: false);
        }

        /// <summary>
        /// The lambdas read the fields each time they are called, so the coordinator always sees
        /// the current environment. It is ready only when initialization completed and a controller
        /// exists.
        /// </summary>
        private StageLightTimelineCoordinator EnsureStageLightTimelineCoordinator()
        {
            if (_stageLightTimelineCoordinator == null)
            {
                _stageLightTimelineCoordinator = new StageLightTimelineCoordinator(
                    () => _currentEnvironment?.EnvironmentController,
                    () => _currentEnvironmentInitializeCompleted && _currentEnvironment?.EnvironmentController != null,
                    CurrentEnvironmentHasStageLightRuntimeLayout,
                    () => _currentEnvironment?.EnvironmentData?.Id);
            }

            return _stageLightTimelineCoordinator;
        }

        /// <summary>
        /// True only when stage light data exists and yields a layout JSON that is not blank.
        /// </summary>
        private bool CurrentEnvironmentHasStageLightRuntimeLayout()
        {
            var stageLightData = _currentEnvironment?.EnvironmentData?.stageLightSystemRuntimeData;
            return stageLightData != null
                   && stageLightData.TryGetLayoutJson(out var json, out _)
                   && !string.IsNullOrWhiteSpace(json);
        }

        /// <summary>
        /// Unity calls OnDisable before OnDestroy for an enabled component, so the other
        /// subscriptions are already gone. This repeats the cleanup that matters and unloads the
        /// scene that is still managed.
        /// </summary>
        void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            ClientRunner.OnServerChanged -= OnListenerServerChanged;
            _instancingCts?.Cancel();
            _instancingCts?.Dispose();
            _instancingCts = null;
            ClearPendingGpuInstancingRenderers();
            ClearColliderProxies();
            _stageLightMusicSyncCoordinator?.Dispose();
            _stageLightMusicSyncCoordinator = null;
            // The unload is fire-and-forget, because OnDestroy cannot await.
            UnloadAddressableScene();
        }

        /// <summary>
        /// 管理しているAddressableシーンをアンロードします
        /// </summary>
        private void UnloadAddressableScene()
        {
            // Only a scene recorded through MarkSceneLoaded and not yet cleared is unloaded.
            if (_sceneLifecycle.HasCurrentScene)
            {
                _sceneLifecycle.UnloadCurrentSceneAsync().Forget();
            }
        }
        
        /// <summary>
        /// Runs inside the build lock, right before each generation.
        /// </summary>
        private void ConfigureGpuInstancingOptions()
        {
            if (InstancingDataExtractorRuntime == null)
                return;

            InstancingDataExtractorRuntime.ConfigureRuntimeOptions(_enableLightmappedGpuInstancing);
        }

        /// <summary>
        /// Logs scene changes only when the lighting debug log is enabled.
        /// </summary>
        private void OnActiveSceneChanged(Scene previousScene, Scene newScene)
        {
            if (_enableLightingDebugLog == false)
                return;

            LogHelper.LogWarning($"[LightingDebug] Active scene changed: [{previousScene.name}] -> [{newScene.name}] loadedScenes={BuildLoadedScenesSummary()}");
        }

        private string BuildLoadedScenesSummary()
        {
            if (SceneManager.sceneCount <= 0)
                return "<none>";

            var parts = new List<string>(SceneManager.sceneCount);
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                parts.Add($"{scene.name}(loaded={scene.isLoaded},handle={scene.handle})");
            }

            return string.Join(" | ", parts);
        }

        /// <summary>
        /// Debug counts for one scene's renderers. A renderer counts as baked when its
        /// lightmapIndex is 0 or more, and as out of range when that index is at or beyond the
        /// number of loaded lightmaps. For example, with 2 lightmaps an index of 3 counts as out of
        /// range.
        /// </summary>
        private void DumpLightingState(Scene targetScene, string stage, string sceneKeyName)
        {
            if (_enableLightingDebugLog == false)
                return;

            int renderers = 0;
            int renderersWithLightmapIndex = 0;
            int renderersWithOutOfRangeLightmapIndex = 0;
            var lightmaps = LightmapSettings.lightmaps;
            // A null lightmaps array is treated as zero lightmaps, so every baked renderer then
            // counts as out of range.
            int lightmapCount = lightmaps != null ? lightmaps.Length : 0;
            var lightmapMode = LightmapSettings.lightmapsMode;

            // An invalid or unloaded target still logs, with zero renderer counts.
            if (targetScene.IsValid() && targetScene.isLoaded)
            {
                var roots = targetScene.GetRootGameObjects();
                foreach (var root in roots)
                {
                    var list = root.GetComponentsInChildren<MeshRenderer>(true);
                    foreach (var renderer in list)
                    {
                        if (renderer == null)
                            continue;

                        renderers++;
                        if (renderer.lightmapIndex >= 0)
                        {
                            renderersWithLightmapIndex++;
                            if (renderer.lightmapIndex >= lightmapCount)
                                renderersWithOutOfRangeLightmapIndex++;
                        }
                    }
                }
            }

            LogHelper.LogWarning($"[LightingDebug] stage=[{stage}] key=[{sceneKeyName}] target=[{targetScene.name}] active=[{SceneManager.GetActiveScene().name}] " +
                                  $"sceneCount=[{SceneManager.sceneCount}] lightmaps=[{lightmapCount}] mode=[{lightmapMode}] " +
                                  $"renderers=[{renderers}] bakedRenderers=[{renderersWithLightmapIndex}] bakedOutOfRange=[{renderersWithOutOfRangeLightmapIndex}] loadedScenes={BuildLoadedScenesSummary()}");
        }
        #endregion
        
    }
}
