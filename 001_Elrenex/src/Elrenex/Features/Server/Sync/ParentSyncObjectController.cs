/*
 * Keeps one networked scene object in step across peers: it loads the object's visual, links it
 * into the scene hierarchy and registers it with the game's event and DJ-group managers. On spawn,
 * the state authority runs Init at once. Other peers run it at spawn when no visual exists yet,
 * and also subscribe to the layout-loaded event; Init's guard makes any later call return early.
 * Init shows a placeholder cube and waits for a download result, which arrives later through a
 * handler that calls SetupVisual; SetupVisual may then combine meshes. The _isAlive flag, cleared
 * by OnDestroy and Despawned, stops async steps from touching a dead object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Common.Data.Network;
using Gilzoide.UpdateManager;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared;
using Elrenex.Shared.Config;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Media;
using Elrenex.Shared.VContainer;
using UnityEngine;
using GPUInstancingIgnore = Elrenex.GPUInstancing.GPUInstancingIgnore;
using VContainer;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Shared.Utils;
using Elrenex.Core.Log;
using Object = UnityEngine.Object;

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.IN_GAME)]
    public class ParentSyncObjectController : NetworkBehaviour, IInterestEnter, IInterestExit
    {
        /// <summary>
        /// Source of the id, name, resource key and version, tags and parent id read throughout
        /// this class.
        /// </summary>
        [Networked] public NetworkedSceneObject NetworkedSceneObject { get; set; }
        [Networked] public int numberComponent { get; set; } = -1;
        [Networked] public NetworkBool IsNeedCombineMesh { get; set; }
        [Networked] public NetworkBool IsDjGroup { get; set; }
        /// <summary>
        /// Written only on the state authority's paths, by OnOffComponents and by the delayed
        /// DJ-group scan.
        /// </summary>
        [Networked] public NetworkBool GroupStatus { get; set; }
        #region Private Variables

        /// <summary>
        /// Delivers spawned addressables through its OnAddressableSpawned event, which
        /// CreateRequestDownloadData filters by the id it gets back.
        /// </summary>
        [Inject] private ProcessingManagerForDownload _processingManager;
        /// <summary>
        /// Receives INIT and LOADED job status around SetupVisual, and drops this object's id on
        /// despawn.
        /// </summary>
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        /// <summary>
        /// Filled by Init with each non-empty networked tag, then handed to the event controller.
        /// </summary>
        [SerializeField] public List<string> Tags = new List<string>();
        /// <summary>
        /// Group names scanned by CheckAndAddToDJGroup; only "Light" and "Vfx" have cases there, so
        /// "LightBeam" adds no group.
        /// </summary>
        private List<string> _lstDjGroups = new List<string>() {"Light", "LightBeam", "Vfx"};
        #endregion

        #region Public Variables

        /// <summary>
        /// Resolved through the lifetime-scope singleton on every access, not cached.
        /// </summary>
        InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        public Action<GameObject> OnAddressableLoaded;
        /// <summary>
        /// Static, so one subscriber hears from every controller whose visual finishes loading.
        /// </summary>
        public static event Action<ParentSyncObjectController> OnVisualLoaded;

        #endregion

        /// <summary>
        /// Null until SetupVisual stores the loaded visual; Spawned and OnChangedIsNeedCombine test
        /// it.
        /// </summary>
        private Transform visualComponent;

        #region Mesh Combine
        /// <summary>
        /// Set by RunCombineMesh, which sets exactly one of these three flags on each path that
        /// finds a mesh or skinned renderer and leaves all three unchanged when it finds neither.
        /// </summary>
        public bool IsContainMesh;
        public bool IsContainSkinnedMesh; //Combine skin mesh into whole thing anim not working
        public bool IsContainGOSkinnedMesh; //GOSkinnedMeshRenderer only 1 Skin Mesh anim work this trick.
        public Mesh Mesh;
        public GameObject GOSkinnedMeshRenderer;
        #endregion
        /// <summary>
        /// Placeholder cube shown while a download is pending; SetupVisual destroys it.
        /// </summary>
        private GameObject _loadingGO;
        public ParentObjectEventController ParentObjectEventController;

        /// <summary>
        /// True from Awake until OnDestroy or Despawned.
        /// </summary>
        private bool _isAlive;
        /// <summary>
        /// Makes Init run at most once, even though clients can reach it both from Spawned and from
        /// the layout-loaded event.
        /// </summary>
        private bool _initStarted;

        /// <summary>
        /// GroupStatus is set for any componentType, but only "Light" and "Vfx" switch children;
        /// "Light" switches the LightComponentNetworkSync children.
        /// </summary>
        public void OnOffComponents(string componentType, bool status)
        {
            GroupStatus = status;
            switch (componentType)
            {
                case "Light":
                    OnOffLightBeam(status);
                    break;
                case "Vfx":
                    OnOffVfx(status);
                    break;
            }
        }

        private void OnOffLightBeam(bool status)
        {
            // Scans the whole child hierarchy on each call; Unity's default here skips inactive
            // children.
            foreach (LightComponentNetworkSync c in GetComponentsInChildren<LightComponentNetworkSync>())
            {
                c.Status = status;
            }
        }

        private void OnOffVfx(bool status)
        {
            foreach (VfxComponentNetworkSync c in GetComponentsInChildren<VfxComponentNetworkSync>())
            {
                c.Status = status;
            }
        }

        #region Unity Method

        protected virtual void Awake()
        {
            _isAlive = true;
            // Added in Awake so the event controller exists before SetObjectData or Init registers
            // it.
            ParentObjectEventController = gameObject.AddComponent<ParentObjectEventController>();
        }

        private void OnDestroy()
        {
            _isAlive = false;
            // Removes the static subscription so the event no longer points at a destroyed
            // instance.
            LayoutModelLoader.OnLoaded -= OnLoadedLayout;
        }


        public override void Spawned()
        {
            if (!IsAlive()) return;

            if (!HasStateAuthority)
            {
                // The subscription is removed again in OnLoadedLayout, OnDestroy and Despawned.
                LayoutModelLoader.OnLoaded += OnLoadedLayout;
                if (visualComponent == null)
                {
                    // When this runs, the later OnLoadedLayout call to Init returns early because
                    // _initStarted is already set.
                    Init();
                }

                return;
            }

            Init();
        }

        private void OnLoadedLayout(RoomLayoutData obj)
        {
            LayoutModelLoader.OnLoaded -= OnLoadedLayout;
            Init();
        }

        private async void Init()
        {
            if (!IsAlive())
            {
                return;
            }

            if (_initStarted)
            {
                return;
            }

            _initStarted = true;
            gameObject.name = "[Sync] " + NetworkedSceneObject.name;


            // With no resource key, an empty GameObject becomes the visual at once, so no cube or
            // download is involved.
            if (string.IsNullOrEmpty(NetworkedSceneObject.resource.key.ToString()))
            {
                var visualAsset = new GameObject();
                SetupVisual(visualAsset);
            }
            else
            {
                _loadingGO = GameObject.CreatePrimitive(PrimitiveType.Cube);
                _loadingGO.transform.SetParent(transform);
                _loadingGO.transform.localPosition = new Vector3(0, 0, 0);
                _loadingGO.transform.localScale = new Vector3(1, 1, 1);
                _loadingGO.gameObject.name = "LoadingCube";
                // CreatePrimitive attaches a BoxCollider, removed below so the placeholder adds no
                // collision.
                _loadingGO.gameObject.AddComponent<GPUInstancingIgnore>();
                var boxCollider = _loadingGO.GetComponent<BoxCollider>();
                if (boxCollider != null) Destroy(boxCollider);

                // Completes once the download id is known and the handler is subscribed, not when
                // the visual loads; the steps below run before SetupVisual.
                await CreateRequestDownloadData(NetworkedSceneObject.resource);
            }

            // The object may have been destroyed or despawned during the await.
            if (!IsAlive()) return;

            _inGamePresenter
                .GetManager<GameEventManager>()
                .RegisterObject(NetworkedSceneObject.id.ToString(), ParentObjectEventController);

            foreach (var tag in NetworkedSceneObject.tags)
            {
                if (!string.IsNullOrEmpty(tag.ToString()))
                {
                    Tags.Add(tag.ToString());
                }
            }


            OnChangedIsDjGroup();

            // Only the authority gets this trigger collider, a cube 0.01 units on each side.
            if (HasStateAuthority)
            {
                BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
                Vector3 fraction = Vector3.one * 0.01f;
                boxCollider.size = fraction;
                boxCollider.isTrigger = true;
            }

            ParentObjectEventController.SetTags(Tags);
            ParentObjectEventController.SetObjectId(NetworkedSceneObject.id.ToString());
        }

        #endregion

        #region Public Method

        public void OnChangedGroupStatus()
        {
            if (HasStateAuthority) return;
        }

        /// <summary>
        /// Sets up the game object's data when it is first created and attaches it to its parent.
        /// </summary>
        public void SetObjectData(NetworkedSceneObject networkedSceneObject)
        {
            NetworkedSceneObject = networkedSceneObject;
            // Registered by id before parenting, as a local object is: Init registers it only after its model's
            // download request, and a child spawned in between would otherwise queue for a flush that has passed.
            _inGamePresenter.GetManager<GameEventManager>().RegisterObject(NetworkedSceneObject.id.ToString(), ParentObjectEventController);
            SetParentNetworkedSceneObject();
        }
        [ContextMenu("test")]
        private void CheckAndAddToDJGroup()
        {
            // The scan runs one second later, so children attached during that delay are counted.
            TaskUtil.Delay(this, () =>
            {
                foreach (string djGroup in _lstDjGroups)
                {
                    bool isContainComponent = false;

                    // Only the authority writes the networked GroupStatus; other peers just
                    // register groups whose components they find.
                    if (HasStateAuthority)
                    {
                        bool status = false;
                        switch (djGroup)
                        {
                            case "Light":
                                LightComponentNetworkSync[] lightComponents = GetComponentsInChildren<LightComponentNetworkSync>();
                                if (lightComponents.Length == 0) break;

                                isContainComponent = true;
                                // Assigning the found component to a bool uses Unity's
                                // object-to-bool conversion, so status is true when any child
                                // light is on: lights with Status false, true, false give a
                                // non-null match and so true.
                                status = lightComponents.FirstOrDefault(item => item.Status);
                                break;
                            case "Vfx":
                                VfxComponentNetworkSync[] vfxComponents = GetComponentsInChildren<VfxComponentNetworkSync>();
                                if (vfxComponents.Length != 0)
                                {
                                    isContainComponent = true;
                                    status = vfxComponents.FirstOrDefault(item => item.Status);
                                }

                                break;
                        }

                        if (isContainComponent)
                        {
                            // Overwritten for each matching group in list order, so with both
                            // groups present the Vfx result wins; lights on and effects off leave
                            // it false.
                            GroupStatus = status;
                            _inGamePresenter.GetManager<DJGroupsManager>().AddGroup(djGroup, NetworkedSceneObject.id.ToString(), this);
                        }
                    }
                    else
                    {
                        switch (djGroup)
                        {
                            case "Light":
                                isContainComponent = GetComponentInChildren<LightComponentNetworkSync>() != null;
                                break;
                            case "Vfx":
                                isContainComponent = GetComponentInChildren<VfxComponentNetworkSync>() != null;
                                break;
                        }

                        if (isContainComponent)
                        {
                            _inGamePresenter.GetManager<DJGroupsManager>().AddGroup(djGroup, NetworkedSceneObject.id.ToString(), this);
                        }
                    }
                }
            }, 1f);
        }
        
        /// <summary>
        /// With no parent id the object moves to the world origin. Otherwise it is reparented under
        /// an already registered parent, or queued under the parent id until that parent registers.
        /// Then any children queued under this object's id are adopted and their queue entry
        /// removed.
        /// </summary>
        private void SetParentNetworkedSceneObject()
        {
            if (string.IsNullOrEmpty(NetworkedSceneObject.parentId.ToString()))
            {
                gameObject.transform.position = new Vector3(0, 0, 0);
            }
            else
            {
                GameEventManager eventManager = _inGamePresenter.GetManager<GameEventManager>();
                if (eventManager.GetObjectById(NetworkedSceneObject.parentId.ToString(), out ParentObjectEventController parentController))
                {
                    // Assigning transform.parent keeps the child's world position.
                    gameObject.transform.parent = parentController.gameObject.transform;
                }
                else
                {
                    eventManager.RegisterNetObjectSetParent(NetworkedSceneObject.parentId.ToString(), this);
                }
            }

            GameEventManager gameEventManager = _inGamePresenter.GetManager<GameEventManager>();
            if (gameEventManager.GetListNetObjectById(NetworkedSceneObject.id.ToString(), out List<ParentSyncObjectController> children))
            {
                foreach (ParentSyncObjectController child in children)
                {
                    child.gameObject.transform.parent = gameObject.transform;
                }

                gameEventManager.RemoveListNetObjectByIdInQueueNetObjectSetParent(NetworkedSceneObject.id.ToString());
            }
        }

        /// <summary>
        /// Also called at the end of SetupVisual, so a flag that is set before the visual exists
        /// takes effect once it loads.
        /// </summary>
        public void OnChangedIsNeedCombine()
        {
            if (IsNeedCombineMesh && visualComponent != null)
            {
                RunCombineMesh();
            }
        }
        
        public void OnChangedIsDjGroup()
        {
            if (IsDjGroup)
            {
                CheckAndAddToDJGroup();
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _isAlive = false;
            LayoutModelLoader.OnLoaded -= OnLoadedLayout;
            // Removes this id from both managers so they keep no entry for a despawned object.
            _inGamePresenter.GetManager<GameEventManager>().RemoveObject(NetworkedSceneObject.id.ToString());
            _processingManagerForComponent.RemoveObject(NetworkedSceneObject.id.ToString());
        }

        #endregion

        #region Private Method

        /// <summary>
        /// The resource version is passed as the query and the key as the addressable key. The
        /// returned id lets the local handler ignore results for other objects. A success for this
        /// id runs SetupVisual between the INIT and LOADED status updates; any other result for
        /// this id just unsubscribes.
        /// </summary>
        private async Task CreateRequestDownloadData(ResourceSceneObject resourceSceneObject)
        {
            var query = resourceSceneObject.version.ToString();
            var addressableKey = resourceSceneObject.key.ToString();
            int goId = await _processingManager.DownloadAddressable<GameObject>(query, addressableKey);

            // If the object died during the await, the handler is never subscribed.
            if (!IsAlive()) return;

            void OnAddressableSpawnedHandler(AddressableSpawnResult result)
            {
                // A handler outliving its object removes itself on the next event it receives.
                if (!IsAlive())
                {
                    _processingManager.OnAddressableSpawned -= OnAddressableSpawnedHandler;
                    return;
                }

                if (result.IsSuccessMatch(goId))
                {
                    _processingManagerForComponent.UpdateJobStatus(goId.ToString(), addressableKey, WorldObjectStatus.INIT);
                    SetupVisual(result.GoVisual);
                    _processingManagerForComponent.UpdateJobStatus(goId.ToString(), addressableKey, WorldObjectStatus.LOADED);
                    _processingManager.OnAddressableSpawned -= OnAddressableSpawnedHandler;
                }
                else if (result.GameObjectID == goId) // or failure
                {
                    _processingManager.OnAddressableSpawned -= OnAddressableSpawnedHandler;
                }
            }

            _processingManager.OnAddressableSpawned += OnAddressableSpawnedHandler;
        }

        protected virtual void SetupVisual(GameObject visualAsset)
        {
            if (!IsAlive() || visualAsset == null)
            {
                LogHelper.LogError(
                    $"[EntitiesRootLoad] SetupVisual skipped id={NetworkedSceneObject.id} name={NetworkedSceneObject.name} " +
                    $"alive={IsAlive()} visualNull={visualAsset == null}");
                return;
            }

            // Checks the C# reference rather than Unity's overloaded equality, so a cube that is
            // already destroyed still passes and Destroy is still called.
            if (!ReferenceEquals(_loadingGO, null))
            {
                Destroy(_loadingGO);
            }

            visualAsset.name = "Visual";
            // worldPositionStays false keeps the visual's local position, rotation and scale as
            // they were, now relative to this object.
            visualAsset.transform.SetParent(transform, false);

            visualComponent = visualAsset.transform;
            OnAddressableLoaded?.Invoke(visualAsset);
            OnVisualLoaded?.Invoke(this);
            OnChangedIsNeedCombine();
        }

        /// <summary>
        /// Unity's overloaded comparison makes this != null false once the native object is
        /// destroyed, even before OnDestroy clears the flag.
        /// </summary>
        private bool IsAlive() => _isAlive && this != null;

        public Transform GetVisualComponent()
        {
            return visualComponent;
        }
        
        /// <summary>
        /// Expects visualComponent to be set, as OnChangedIsNeedCombine checks. A convex
        /// MeshCollider is always added first. Mesh filters are merged into the collider's mesh.
        /// Without mesh filters, one skinned renderer selects the visual's first child; several are
        /// combined through a callback.
        /// </summary>
        public void RunCombineMesh()
        {
            var meshCollider = visualComponent.gameObject.AddComponent<MeshCollider>();
            meshCollider.convex = true;
            
            var meshFilters = visualComponent.GetComponentsInChildren<MeshFilter>();
            if (meshFilters.Length == 0)
            {
                var skinnedMeshRenderers = visualComponent.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skinnedMeshRenderers.Length == 1)
                {
                    IsContainMesh = false;
                    IsContainSkinnedMesh = false;
                    IsContainGOSkinnedMesh = true;
                    // Takes the visual's first child, not necessarily the object that holds the
                    // skinned renderer.
                    GOSkinnedMeshRenderer = visualComponent.transform.GetChild(0).gameObject;
                }
                else if(skinnedMeshRenderers.Length > 1)
                {
                    GlobalHelper.CombineMeshesBySkinnedMeshRenderer(visualComponent.gameObject, (mesh) =>
                    {
                        // Set inside the callback, so these flags change only when the helper
                        // invokes it.
                        IsContainMesh = false;
                        IsContainSkinnedMesh = true;
                        IsContainGOSkinnedMesh = false;
                        Mesh = new Mesh();
                        Mesh = mesh;
                    });
                }
                
                // With neither mesh filters nor skinned renderers, the convex collider is left
                // without a mesh and the flags are unchanged.
                return;
            }

            var (mergedMesh, materials) = GlobalHelper.MeshCombiner(meshFilters);
            meshCollider.sharedMesh = mergedMesh;
            Mesh = new Mesh();
            Mesh = mergedMesh;
            
            IsContainMesh = true;
            IsContainSkinnedMesh = false;
            IsContainGOSkinnedMesh = false;
        }

        #endregion

        /// <summary>
        /// Area-of-interest callbacks; both only log a warning with the object's name.
        /// </summary>
        public void InterestEnter(PlayerRef player)
        {
            LogHelper.LogWarning(">>>>>>>>>>>> " + gameObject.name + " AOI Enter", gameObject);
        }

        public void InterestExit(PlayerRef player)
        {
            LogHelper.LogWarning(">>>>>>>>>>>> " + gameObject.name + " AOI Exit", gameObject);
        }
    }
}
