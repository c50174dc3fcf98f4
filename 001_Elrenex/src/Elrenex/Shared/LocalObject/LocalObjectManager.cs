/*
 * Builds the local, non-networked scene objects for one environment of a room layout. When
 * LayoutModelLoader raises OnLoaded, or the environment index changes, it waits for the in-game
 * scope if needed. Then it replaces the parent object with a new one and creates one
 * ParentLocalObjectController per entity. The layout, the environment index and LocalObjectsParent
 * are shared by these paths and by a test spawner that clones the first entity at random
 * positions. Two counters are exposed, and the networked one raises OnNetworkedObjectNumberChanged
 * when it changes.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fusion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using UnityEngine;
using VContainer;
using SceneObject = Elrenex.Shared.Datas.SceneObject;


namespace Elrenex.Shared.LocalObject
{
    [Injectable(Scope.ROOT)]
    public class LocalObjectManager : MonoBehaviour
    {
        [HeaderAttribute("LAYOUT_MODEL")] 
        [Inject] private RoomLayoutData _roomLayoutData;
        [Space()]
        [SerializeField]
        private ParentLocalObjectController parentLocalObjectPrefab;
        [Inject]
        private ProcessingManagerForComponent _processingManagerForComponent;
        [SerializeField]
        public Transform LocalObjectsParent;
        /// <summary>
        /// Selects which entry of _roomLayoutData.Environments is spawned; it starts at 0 and is
        /// checked against the list in SetData.
        /// </summary>
        private int _currentStaticNumber;
        private int _currentEnvironmentIndex;
        
        //Network object
        [Networked]
        [OnChangedRender(nameof(NumberCullingObjectNetworkChanged))]
        public int NetworkedObjectNumber { get; set; }
        public Action<int> OnNetworkedObjectNumberChanged;
        
        //Static object
        public int StaticObjectNumber { get; set; }
        public Action<int> OnStaticObjectNumberChanged;
        
        /// <summary>
        /// Editor context-menu entry that rebuilds from the injected layout without waiting for a
        /// load event.
        /// </summary>
        [ContextMenu("LoadLocalObject")]
        public void LoadGameObject()
        {
            OnLayoutLoaded(_roomLayoutData);
        }
        
        public void OnEnable()
        {
            LayoutModelLoader.OnLoaded += OnLayoutLoaded;
        }

        /// <summary>
        /// The parent is kept across scene loads, so it has to be destroyed here or it would
        /// outlive this manager.
        /// </summary>
        public void OnDisable()
        {
            LayoutModelLoader.OnLoaded -= OnLayoutLoaded;
            DestroyLocalParent();
        }

        private void DestroyLocalParent()
        {
            if(LocalObjectsParent != null)
            {
                // The call that clears static object data is started here and not awaited before
                // the parent is destroyed.
                InGameLifeTimeScope.Instance.InGamePresenter.GetManager<GameEventManager>().ClearDataObjectStaticAsync();
                Destroy(LocalObjectsParent.gameObject);
            }
        }
        
        
        /// <summary>
        /// Stores the layout first, so a later SetCurrentEnvironmentIndex reuses it. Spawning waits
        /// until InGameLifeTimeScope.Instance is set, and the method returns to the caller at that
        /// await.
        /// </summary>
        private async void OnLayoutLoaded(RoomLayoutData roomLayoutData)
        {
            _roomLayoutData = roomLayoutData;
            await UniTask.WaitUntil(() => InGameLifeTimeScope.Instance != null);
            CreateStaticEnvironmentParent();
            SetData();
        }

        /// <summary>
        /// There is no range check here: an invalid index still replaces the parent, then SetData
        /// logs an error, leaving an empty parent.
        /// </summary>
        public void SetCurrentEnvironmentIndex(int environmentIndex)
        {
            _currentEnvironmentIndex = environmentIndex;
            CreateStaticEnvironmentParent();
            SetData();
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so for one frame the old and new parents
        /// both exist. The new parent sits at the origin and survives scene loads.
        /// </summary>
        private void CreateStaticEnvironmentParent()
        {
            if (LocalObjectsParent != null)
            {
                Destroy(LocalObjectsParent.gameObject);
            }
            
            LocalObjectsParent = new GameObject("LocalObjectParent").transform;
            LocalObjectsParent.localPosition = new Vector3(0,0,0);
            DontDestroyOnLoad(LocalObjectsParent.gameObject);
        }
        
        /// <summary>
        /// Returns true as soon as one component's "$type" string is in
        /// Constant.ListComponentNeedCombineMesh, and false when no component matches or the list
        /// is empty.
        /// </summary>
        private bool IsNeedCombineMesh(ParentLocalObjectController parentLocalObjectController, SceneObject sceneObject)
        {
            //Check if object have component need combine mesh
            foreach (var componentJObject in sceneObject.components)
            {
                var componentType = (string)componentJObject["$type"];
                if (Constant.ListComponentNeedCombineMesh.Contains(componentType))
                {
                    return true;
                }
            }

            return false;
        }
        
        private void SetData()
        {
            // Reset runs before any checks, so it happens even when nothing is spawned.
            _processingManagerForComponent.ResetSetupStatus();
            
            if (_roomLayoutData?.Environments == null)
            {
                LogHelper.LogError("[EntitiesRootLoad/Local] roomLayoutData.Environments is null. No local environment objects will be spawned.");
                return;
            }

            // Example: with 2 environments, only index 0 or 1 passes; index 2 or -1 logs this
            // error and spawns nothing.
            if (_currentEnvironmentIndex < 0 || _currentEnvironmentIndex >= _roomLayoutData.Environments.Count)
            {
                LogHelper.LogError(
                    $"[EntitiesRootLoad/Local] Invalid environment index={_currentEnvironmentIndex} environmentCount={_roomLayoutData.Environments.Count}. No local environment objects will be spawned.");
                return;
            }

            var localEntities = _roomLayoutData.Environments[_currentEnvironmentIndex].Entities;
            var environmentId = _roomLayoutData.Environments[_currentEnvironmentIndex].Id;
            LogHelper.LogWarning(
                $"[EntitiesRootLoad/Local] SetData environmentIndex={_currentEnvironmentIndex} environmentId={environmentId} localEntities={(localEntities?.Count ?? 0)}");
            
            if (localEntities == null)
            {
                LogHelper.LogError(
                    $"[EntitiesRootLoad/Local] Environment entities is null environmentIndex={_currentEnvironmentIndex} environmentId={environmentId}.");
                return;
            }
            
            foreach (var entity in localEntities)
            {
                // A null entity is logged and skipped, and the rest of the list is still spawned.
                if (entity == null)
                {
                    LogHelper.LogError($"[EntitiesRootLoad/Local] Local entity is null environmentId={environmentId}.");
                    continue;
                }

                // Each entity gets its own controller under the current parent, so the next
                // rebuild removes them all together.
                var parentLocalObjectController = Instantiate(parentLocalObjectPrefab, LocalObjectsParent);
                parentLocalObjectController.SetData(entity);
            }
        }

        
        //Spawn Local Object
        [SerializeField]
        private int _multiplier = 10;
        /// <summary>
        /// The count is kept in _multiplier, so later context-menu runs reuse it; zero or a
        /// negative count spawns nothing.
        /// </summary>
        public void SpawnLocalObject(int totalClone)
        {
            _multiplier = totalClone;
            TestSpawnLocalObject();
        }

        [ContextMenu("TestSpawnLocalObject")]
        public void TestSpawnLocalObject()
        {
            // The current environment must have at least one entity, because every clone is copied
            // from the first one.
            _processingManagerForComponent.ResetSetupStatus();

            var localEntities = _roomLayoutData.Environments[_currentEnvironmentIndex].Entities;
            
            for (var i = 0; i < _multiplier; i++)
            {
                // Three digits from 0 to 9 give ids such as "3_7_1"; there are only 1000 of them,
                // so clones can share an id.
                var randomGuid = string.Format("{0}_{1}_{2}", UnityEngine.Random.Range(0,10), UnityEngine.Random.Range(0,10), UnityEngine.Random.Range(0,10));
                var randomName = "Spawned_" + randomGuid;
                
                //Create new entity to spawn
                var copiedEntity = new EntityData()
                {
                    Id = randomGuid,
                    Name = randomName,
                    Components = localEntities[0].Components.Select(component =>
                    {
                        var clonedJson = JsonConvert.SerializeObject(component);
                        // The round trip through JSON gives each clone its own component objects,
                        // so moving a clone's transform leaves the template entity unchanged.
                        return JsonConvert.DeserializeObject<JObject>(clonedJson); // Deep clone
                    }).ToArray(),
                    IsGroup = localEntities[0].IsGroup,
                    ParentId = localEntities[0].ParentId,
                    Resource = localEntities[0].Resource,
                    Type = localEntities[0].Type
                };

                // The template must have a Transform component with this exact type name;
                // otherwise null is passed on and indexing it fails.
                var transformJObject = copiedEntity.Components.FirstOrDefault(item => (string)item["$type"] == "Elrenex.Core.Component.Transform, Elrenex.Core");
                UpdatePositionWithRandomPos(transformJObject, 4.6f);
                
                var parentLocalObjectController= Instantiate(parentLocalObjectPrefab, LocalObjectsParent);
                parentLocalObjectController.SetData(copiedEntity);
            }
        }

        /// <summary>
        /// Keeps y and sets x and z each at random in [-radius, radius]; with radius 4.6 a clone
        /// lands within a 9.2-by-9.2 square around the origin.
        /// </summary>
        private void UpdatePositionWithRandomPos(JObject jObject, float radius)
        {
            var Cylinder_HiRes = jObject["position"] as JObject;
            if (Cylinder_HiRes != null)
            {
                var Cylinder_HiRes_Y = Cylinder_HiRes.Value<float>("y");
                var randomX = UnityEngine.Random.Range(-radius,radius);
                var randomZ = UnityEngine.Random.Range(-radius,radius);
                Cylinder_HiRes["x"] = randomX;
                Cylinder_HiRes["y"] = Cylinder_HiRes_Y;
                Cylinder_HiRes["z"] = randomZ;
                
                // The same position object is put back, so this assignment leaves the data as it
                // is.
                jObject["position"] = Cylinder_HiRes;
            }
            else
            {
                LogHelper.LogError("JObject 'position' null !!!.");
            }
        }
        
        //NUMBER_CULLING_OBJECT
        //===============NETWORK
        private void NumberCullingObjectNetworkChanged()
        {
            OnNetworkedObjectNumberChanged?.Invoke(NetworkedObjectNumber);
        }
        //===============STATIC

        private void NumberCullingObjectStaticChanged()
        {
        }
        
        /// <summary>
        /// Callable by any peer and run on the state authority; each call raises the networked
        /// counter by 100, which then triggers the change callback.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_SendNumberCullingObjectNetwork(int num, RpcInfo info = default)
        {
            NetworkedObjectNumber += 100;
        }

        /// <summary>
        /// The state authority raises its local static counter by 100 per call; this value is not
        /// networked.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        public void RPC_SendNumberCullingObjectStatic(int num, RpcInfo info = default)
        {
            StaticObjectNumber += 100;
        }
    }
}
