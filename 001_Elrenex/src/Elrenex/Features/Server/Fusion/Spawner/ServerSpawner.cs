/*
 * Builds and tears down the server's networked world through the Fusion runner. When the layout
 * loader reports a room, it stores the spawn points and spawns one environment object per
 * environment. It then turns each entity into a root room object. Inside that root's pre-spawn
 * callback, it spawns one child network object per recognised component type. Every root and child
 * is added to one list and marked always-interested for each active player, and the same list is
 * replayed for players who join later. A joining player first gets a definer object, and only when
 * that reports loading complete is a player or bot avatar spawned with its remote controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Fusion;
using Gilzoide.UpdateManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using Elrenex.Common.Data.Network;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Core.Player.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Media;
using Elrenex.Shared.Utils;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Random = UnityEngine.Random;

namespace Elrenex.Features.Server.Fusion.Spawner
{
    /// <summary>
    /// Awake must run before any layout or player event arrives, and NetworkRunner must be assigned
    /// by other code before those events are handled, since every spawn goes through it.
    /// </summary>
    public class ServerSpawner : MonoBehaviour
    {
        [Header("Player Network Prefab")] [SerializeField]
        private NetworkObject _networkPlayerPrefab;

        [Space] [SerializeField] private NetworkObject environmentPrefab;

        [SerializeField] private NetworkObject roomObjectPrefab;
        [SerializeField] private NetworkObject roomObjectGrabbablePrefab;
        [SerializeField] private EmojiSpawner _emojiSpawner;

        [Header("Child Component Prefab")] [SerializeField]
        private NetworkObject transformComponentPrefab;

        [SerializeField] private NetworkObject vfxComponentPrefab;
        [SerializeField] private NetworkObject animationComponentPrefab;
        [SerializeField] private NetworkObject lightComponentPrefab;
        [SerializeField] private NetworkObject moveComponentPrefab;
        [SerializeField] private NetworkObject lightBeamComponentPrefab;
        [SerializeField] private NetworkObject collisionComponentPrefab;
        [SerializeField] private NetworkObject cameraFilterComponentPrefab;
        [SerializeField] private NetworkObject meshEffectComponentPrefab;
        [SerializeField] private NetworkObject soundComponentPrefab;
        [SerializeField] private NetworkObject cameraPrefab;
        [SerializeField] private NetworkObject streamObjectPrefab;
        [SerializeField] private NetworkObject rotatePrefab;
        [SerializeField] private NetworkObject triggerEvent;
        [SerializeField] private NetworkObject portalComponentPrefab;
        [SerializeField] private NetworkObject grababbleComponentPrefab;
        [SerializeField] private NetworkObject terrainComponentPrefab;
        [SerializeField] private NetworkObject spawnPointComponentPrefab;
        [SerializeField] private NetworkObject _playerPrefab;
        [SerializeField] private NetworkObject _botPrefab;
        [SerializeField] private NetworkObject _playerDefinerPrefab;
        [SerializeField] private NetworkObject _networkAudioSource;
        [SerializeField] private ProcessingManagerForDownload _processingManagerForDownload;
        [SerializeField] private ProcessingManagerForComponent _processingManagerForComponent;
        [SerializeField] private NetworkEvents _networkEvents;
        /// <summary>
        /// Maps each player to the avatar spawned for them, so that OnPlayerLeft can find and
        /// despawn it; an entry exists only once the player's definer has finished loading.
        /// </summary>
        private Dictionary<PlayerRef, NetworkObject> _spawnedPlayers = new Dictionary<PlayerRef, NetworkObject>();

        //Only for Server
        private readonly List<NetworkObject> _spawnedRoomObjects = new List<NetworkObject>();

        [Header("Media Prefab")]
        [SerializeField] private NetworkObject streamPrefab;
        [SerializeField] private NetworkObject videoPrefab;

        [Header("Environment Effects Prefab")]
        [SerializeField] private NetworkObject cloudEffectPrefab;

        [SerializeField] private NetworkObject windEffectPrefab;
        [SerializeField] private NetworkObject snowEffectPrefab;
        [SerializeField] private NetworkObject rainEffectPrefab;
        [SerializeField] private NetworkObject leavesDropEffectPrefab;

        [Header("Player Remote Controller")] 
        [SerializeField] private NetworkObject djController;

        [SerializeField] private NetworkObject emojiController;
        [HideInInspector] public NetworkRunner NetworkRunner;

        private string catalogPath;
        private string catalogPathAndroid;
        /// <summary>
        /// Component type names that switch a root object's IsNeedCombineMesh on in
        /// OnGameObjectLoaded.
        /// </summary>
        private List<string> _listComponentNeedCombineMesh = Elrenex.Shared.Utils.Constant.ListComponentNeedCombineMesh;

        /// <summary>
        /// Upper bound on entries walked per SpawnRoomObjects call, counted after sorting and
        /// de-duplication; timeline-group entries count toward it even though they spawn nothing.
        /// </summary>
        public int MaxObjectCanSpawn = 500;

        /// <summary>
        /// Source data for the Spawn EnvironmentObjects menu command; if empty, it is filled by the
        /// first SpawnRoomObjects call.
        /// </summary>
        [Header("Test Spawn SyncObject")] [SerializeField]
        private List<SceneObject> _roomObjectsSpawnedForTest;

        /// <summary>
        /// Number of copies of the test list that the menu command builds; with 0 it spawns
        /// nothing.
        /// </summary>
        [SerializeField]
        private int _multiplier = 0;

        /// <summary>
        /// Half-width of the square in which test copies get new X and Z positions.
        /// </summary>
        [SerializeField]
        private float _randomRadius;


        /// <summary>
        /// Hooks player join and leave and layout loading, so the spawner must be enabled in the
        /// scene before the runner starts and the layout loads.
        /// </summary>
        private void Awake()
        {
            _networkEvents.PlayerJoined.AddListener(OnPlayerJoined);
            _networkEvents.PlayerLeft.AddListener(OnPlayerLeft);
            LayoutModelLoader.OnLoaded += OnLayoutModelLoaded;
        }


        /// <summary>
        /// Converts loaded layout entities into SceneObject records and spawns them; a null layout
        /// or null entity list stops early, after the spawn points (and, in the second case,
        /// environments) are already set.
        /// </summary>
        private void OnLayoutModelLoaded(RoomLayoutData roomLayoutData)
        {
            if (roomLayoutData == null)
            {
                LogHelper.LogError("[EntitiesRootLoad] OnLayoutModelLoaded received null RoomLayoutData.");
                return;
            }

            // Drops references from an earlier layout so that players joining afterwards are
            // marked only for the current room's objects.
            _spawnedRoomObjects.Clear();

            // Must come before any player spawns, because GetSpawnPoint reads this list when a
            // player's definer finishes loading.
            SetSpawnPointData(roomLayoutData.Spawnpoints);

            // One environment object per environment of the layout, for its sky, time and weather and the DJ's switches.
            foreach (var environment in roomLayoutData.Environments ?? new List<EnvironmentData>())
                NetworkRunner.Spawn(environmentPrefab, onBeforeSpawned: (_, o) => o.GetComponent<EnvironmentObjectController>().Setup(environment, null, null));

            List<SceneObject> sceneObjects = new List<SceneObject>();

            if (roomLayoutData.Entities == null)
            {
                LogHelper.LogError("[EntitiesRootLoad] roomLayoutData.Entities is null. No root objects will be spawned.");
                return;
            }

            // Null entities are skipped with a log, so the spawned count can be lower than
            // Entities.Count.
            for (int i = 0; i < roomLayoutData.Entities.Count; i++)
            {
                EntityData entity = roomLayoutData.Entities[i];
                if (entity == null)
                {
                    LogHelper.LogError($"[EntitiesRootLoad] EntityData index={i} is null. Skip.");
                    continue;
                }

                // An entity without a Resource still spawns, with a fresh ResourceData whose
                // fields are copied from nothing; its key then counts as absent in the check after
                // SpawnRoomObjects.
                ResourceData resourceSceneObjectData = new ResourceData();

                if (entity.Resource != null)
                {
                    resourceSceneObjectData = new ResourceData
                    {
                        key = entity.Resource.key,
                        type = entity.Resource.type,
                        version = entity.Resource.version
                    };
                }
                else
                {
                    LogHelper.LogError($"[EntitiesRootLoad] EntityData has null Resource id={entity.Id} name={entity.Name} index={i}. It will spawn as empty visual.");
                }

                // Components are passed by reference from the entity, so later reads in
                // SpawnRoomObjects see the same JObjects.
                SceneObject sceneObject = new SceneObject
                {
                    id = entity.Id,
                    name = entity.Name,
                    resource = resourceSceneObjectData,
                    parentId = entity.ParentId,
                    components = entity.Components
                };

                sceneObjects.Add(sceneObject);
            }

            // The false argument keeps the de-duplication by id. For an empty entity list, All is
            // true, so setup is completed at once.
            SpawnRoomObjects(sceneObjects, false);
            // A room with no model to download is set up once it is built: no object will report a status.
            if (sceneObjects.All(o => string.IsNullOrEmpty(o.resource.key)))
                _processingManagerForComponent.CompleteSetup();
        }

        /// <summary>
        /// Spawns the shared audio source object and hands it the world playlists before it goes
        /// live on the network.
        /// </summary>
        public void SpawnNetworkAudioManager(List<Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts.WorldPlayListData> worldPlayList)
        {
            NetworkRunner.Spawn(_networkAudioSource, onBeforeSpawned:
                (runner, o) =>
                {
                    var networkAudioManager = o.GetComponent<NetworkAudioManager>();
                    networkAudioManager.InitWorldPlayLists(worldPlayList);
                });
        }

        /// <summary>
        /// Thin pass-through to the runner, with input authority and a pre-spawn callback supplied
        /// by the caller.
        /// </summary>
        public void SpawnObject(NetworkObject networkObjectPrefab, Vector3 position, Quaternion rotation,
            PlayerRef playerInput, NetworkRunner.OnBeforeSpawned onBeforeSpawned)
        {
            NetworkRunner.Spawn(networkObjectPrefab, position, rotation, playerInput, onBeforeSpawned);
        }

        public void DespawnObject(NetworkObject networkObject)
        {
            NetworkRunner.Despawn(networkObject);
        }

        /// <summary>
        /// Spawns two controllers owned by the player, both parented under the given transform (the
        /// avatar in OnPlayerJoined) and tagged with the player's ref through ParentId.
        /// </summary>
        public void SpawnPlayerRemoteControllers(PlayerRef playerRef, Transform parent)
        {
            NetworkRunner.Spawn(djController, Vector3.zero, Quaternion.identity,
                playerRef,
                onBeforeSpawned:
                (runner, o) =>
                {
                    o.transform.SetParent(parent);
                    o.GetComponent<PlayerRemoteControllerBase>().ParentId = playerRef;
                }
            );

            // The emoji controller also needs this spawner's EmojiSpawner reference, set before
            // spawn so that it is in place when the object starts.
            NetworkRunner.Spawn(emojiController, Vector3.zero, Quaternion.identity,
                playerRef,
                onBeforeSpawned:
                (runner, o) =>
                {
                    o.transform.SetParent(parent);
                    var playerRemoteControllerBase = o.GetComponent<PlayerRemoteControllerBase>();
                    o.GetComponent<EmojiController>().emojiSpawner = _emojiSpawner;
                    playerRemoteControllerBase.ParentId = playerRef;
                });
        }

        /// <summary>
        /// Editor menu command that spawns _multiplier randomised copies of the test list; it does
        /// nothing until that list has entries.
        /// </summary>
        [ContextMenu("Spawn EnvironmentObjects")]
        public void SpawnEnvironmentObjects()
        {
            if (_roomObjectsSpawnedForTest.Count == 0)
            {
                return;
            }

            List<SceneObject> roomObjects = new List<SceneObject>();

            // Example: with 2 test objects and _multiplier 3, six records are built before
            // SpawnRoomObjects removes any repeated ids.
            for (int i = 0; i < _multiplier; i++)
            {
                var sceneObjects = DuplicateListData();
                roomObjects.AddRange(sceneObjects);
            }

            SpawnRoomObjects(roomObjects, false);
        }

        /// <summary>
        /// Builds one copy of every test object, with a random id and a randomised transform
        /// position.
        /// </summary>
        private List<SceneObject> DuplicateListData()
        {
            List<SceneObject> sceneObjects = new List<SceneObject>();
            // Duplicate the room objects and components data on the fly
            for (int i = 0; i < _roomObjectsSpawnedForTest.Count; i++)
            {
                // Three digits 0 to 9 joined by underscores, such as 3_7_1, so there are 1000
                // possible ids. Copies that draw the same id collapse to one in SpawnRoomObjects'
                // DistinctBy.
                var newId =
                    $"{UnityEngine.Random.Range(0, 10)}_{UnityEngine.Random.Range(0, 10)}_{UnityEngine.Random.Range(0, 10)}";
                String baseName = $"Spawned_" + newId;
                var data = new SceneObject()
                {
                    id = newId,
                    name = baseName,
                    components = _roomObjectsSpawnedForTest[i].components
                        .Select(component => JsonConvert.DeserializeObject<JObject>(
                            JsonConvert.SerializeObject(component))).ToArray(),
                    resource = _roomObjectsSpawnedForTest[i].resource,
                    parentId = _roomObjectsSpawnedForTest[i].parentId
                };

                // Components were deep-copied above by a JSON round trip, so changing this
                // transform's position leaves the test source untouched. Resource and parentId are
                // still shared with the source.
                var transformComponent =
                    data.components.FirstOrDefault(item => (string)item["$type"] ==
                                                           "Elrenex.Core.Component.Transform, Elrenex.Core");

                if (transformComponent != null)
                {
                    UpdatePositionWithRandomPos(transformComponent, _randomRadius);
                }

                sceneObjects.Add(data);
            }

            return sceneObjects;
        }


        /// <summary>
        /// Replaces X and Z with independent uniform values in [-radius, radius], which gives a
        /// square and not a disc. Example: radius 5 may give (4.2, y, -3.9) with y unchanged.
        /// </summary>
        private void UpdatePositionWithRandomPos(JObject jObject, float radius)
        {
            // --- Cập nhật vị trí ---
            if (jObject["position"] is JObject positionObject)
            {
                // Lấy giá trị Y của vị trí hiện tại
                float currentY = positionObject.Value<float>("y");

                // Tạo giá trị X, Z mới dựa trên độ lệch ngẫu nhiên
                float newX = Random.Range(-radius, radius);
                float newZ =  Random.Range(-radius, radius);

                // Cập nhật tọa độ của vị trí
                positionObject["x"] = newX;

                positionObject["y"] = currentY;
                positionObject["z"] = newZ;

                // Cập nhật lại position trong JObject chính
                jObject["position"] = positionObject;
            }
            else
            {
                LogHelper.LogError("JObject 'position' null !!!.");
                return;
            }
        }


        /// <summary>
        /// Sorts, filters and spawns room objects. Each root is spawned with its child components
        /// inside its pre-spawn callback and then registered for interest.
        /// </summary>
        private void SpawnRoomObjects(List<SceneObject> roomObjects, bool isTest = false)
        {
            // Only the first call with an empty test list seeds it, so later layouts do not change
            // what the menu command duplicates.
            if (_roomObjectsSpawnedForTest.Count == 0)
            {
                foreach (SceneObject roomObject in roomObjects)
                {
                    _roomObjectsSpawnedForTest.Add(roomObject);
                }
            }

            List<SceneObject> roomObjectsToSpawn;


            // Ordering is by parentId, then id, with the default string comparer, so entries with
            // a null parentId come first. DistinctBy keeps the first entry for each id in that
            // order.
            if (!isTest)
            {
                roomObjectsToSpawn = roomObjects
                    .OrderBy(item => item.parentId)
                    .ThenBy(item => item.id)
                    // Ensure no duplicates for the same id
                    .DistinctBy(item => item.id)
                    .ToList();
            }
            else
            {
                roomObjectsToSpawn = roomObjects
                    .OrderBy(item => item.parentId)
                    .ThenBy(item => item.id)
                    .ToList();
            }

            // The counter rises before the check, so with MaxObjectCanSpawn 500 entries 1 to 500
            // are handled and the method returns on the 501st.
            int spawnCount = 0;
            foreach (var sceneObject in roomObjectsToSpawn)
            {
                spawnCount++;

                if (spawnCount > MaxObjectCanSpawn)
                {
                    return;
                }

                // Entries keyed timeline-group are passed over with no network object, though they
                // still use up the spawn limit.
                if (sceneObject.resource.key != "timeline-group")
                {
                    // Components are matched on their serialised $type name. The Meta component,
                    // if present, supplies the tags and the DJ-group flag.
                    JObject metaComponent = sceneObject.components
                        .FirstOrDefault(item =>
                            (string)item["$type"] == "Elrenex.Core.Component.Meta, Elrenex.Core");

                    ResourceSceneObject resourceSceneObject = new ResourceSceneObject
                    {
                        key = sceneObject.resource.key,
                        type = sceneObject.resource.type,
                        version = sceneObject.resource.version
                    };

                    var netSceneObject = new NetworkedSceneObject()
                    {
                        id = sceneObject.id,
                        parentId = sceneObject.parentId,
                        resource = resourceSceneObject,
                        name = sceneObject.name,
                    };

                    // Each tag goes into its own index of the networked tags collection, in the
                    // order of the JSON array.
                    if (metaComponent != null)
                    {
                        JArray tags = (JArray)metaComponent["tags"];

                        for (int i = 0; i < tags.Count; i++)
                        {
                            netSceneObject.tags.Set(i, tags[i].Value<string>());
                        }
                    }

                    JObject grabbableComponent = sceneObject.components
                        .FirstOrDefault(item =>
                            (string)item["$type"] == "Elrenex.Core.Component.Grabbable, Elrenex.Core");

                    netSceneObject.isGrabbable = grabbableComponent != null;


                    // Any Grabbable component selects the grabbable root prefab; it also forces
                    // IsNeedCombineMesh in OnGameObjectLoaded.
                    NetworkObject spawnedObject_ = netSceneObject.isGrabbable ? roomObjectGrabbablePrefab : roomObjectPrefab;

                    // Everything in the callback runs before the root is live, so its data, name
                    // and child components exist when it first reaches clients.
                    NetworkObject rootParent = NetworkRunner.Spawn(spawnedObject_, Vector3.zero, Quaternion.identity,
                        onBeforeSpawned:
                        (_, o) =>
                        {
                            ParentSyncObjectController parent = o.GetComponent<ParentSyncObjectController>();

                            // Example: an entity with 4 components stores 3 here.
                            parent.numberComponent = sceneObject.components.Length - 1;
                            parent.name = netSceneObject.name + " (Spawned)";
                            parent.SetObjectData(netSceneObject);

                            if (metaComponent != null)
                            {
                                parent.IsDjGroup = (bool)metaComponent["isDjGroup"];
                            }

                            // Child components are spawned here, inside the root's callback, and
                            // parented to the root's transform.
                            OnGameObjectLoaded(sceneObject, parent);
                        });

                    // A null result skips interest registration for this entry only; the loop
                    // continues with the next one.
                    if (rootParent == null)
                    {
                        LogHelper.LogError($"[EntitiesRootLoad] NetworkRunner.Spawn returned null id={sceneObject.id} name={sceneObject.name} prefab={(spawnedObject_ != null ? spawnedObject_.name : "<null>")}");
                        continue;
                    }

                    RegisterRoomNetworkObjectForInterest(rootParent, sceneObject.id, sceneObject.name);
                }
            }
        }

        /// <summary>
        /// Keeps the object for players who join later and marks it for everyone present now; a
        /// null object is ignored.
        /// </summary>
        private void RegisterRoomNetworkObjectForInterest(NetworkObject networkObject, string objectId, string objectName)
        {
            if (networkObject == null)
            {
                return;
            }

            _spawnedRoomObjects.Add(networkObject);
            MarkRoomObjectAlwaysInterestedForAllPlayers(networkObject, objectId, objectName);
        }

        /// <summary>
        /// Does nothing unless the runner exists and is the server.
        /// </summary>
        private void MarkRoomObjectAlwaysInterestedForAllPlayers(NetworkObject networkObject, string objectId, string objectName)
        {
            if (NetworkRunner == null || !NetworkRunner.IsServer || networkObject == null)
            {
                return;
            }

            foreach (PlayerRef player in NetworkRunner.ActivePlayers)
            {
                MarkRoomObjectAlwaysInterested(networkObject, player, objectId, objectName);
            }
        }

        /// <summary>
        /// PlayerRef.None is skipped because there is no real player to mark.
        /// </summary>
        private void MarkRoomObjectAlwaysInterested(NetworkObject networkObject, PlayerRef player, string objectId, string objectName)
        {
            if (networkObject == null || player == PlayerRef.None)
            {
                return;
            }

            // Room scene có 2 lớp network object:
            // 1) ParentSyncObjectController: entity PlainObject/Image/SpawnPoint...
            // 2) Component prefab: MeshFilter/MeshRenderer/VFX/Light/Movement/EventListener...
            // Cả hai phải ở trạng thái Always Interested nếu game chạy AOI.
            networkObject.SetPlayerAlwaysInterested(player, true);
        }

        /// <summary>
        /// Visits components in array order. It sets the combine-mesh flag when needed and spawns a
        /// child for each component.
        /// </summary>
        private void OnGameObjectLoaded(SceneObject sceneObject, ParentSyncObjectController rootParent)
        {
            foreach (JObject componentData in sceneObject.components)
            {
                string type = (string)componentData["$type"];

                // && binds tighter than ||, so the flag is set either for a listed type while it
                // is still off, or for any component of a grabbable root. Once true, it never goes
                // back to false here.
                if (rootParent.IsNeedCombineMesh == false && _listComponentNeedCombineMesh.Contains(type) ||
                    rootParent.NetworkedSceneObject.isGrabbable == true)
                {
                    rootParent.IsNeedCombineMesh = true;
                }

                SpawnRoomObjectComponent(rootParent.transform, componentData);
            }
        }

        /// <summary>
        /// Spawns the child network object for one component. The type-to-prefab table is rebuilt
        /// on every call.
        /// </summary>
        private void SpawnRoomObjectComponent(Transform roomObject, JObject componentData)
        {
            Dictionary<string, NetworkObject> components = new Dictionary<string, NetworkObject>
            {
                { "Elrenex.Core.Component.Transform, Elrenex.Core", transformComponentPrefab },
                { "Elrenex.Core.Component.VFX, Elrenex.Core", vfxComponentPrefab },
                { "Elrenex.Core.Component.Animation, Elrenex.Core", animationComponentPrefab },
                { "Elrenex.Core.Component.LightProperty, Elrenex.Core", lightComponentPrefab },
                { "Elrenex.Core.Component.LightBeam, Elrenex.Core", lightBeamComponentPrefab },
                { "Elrenex.Core.Component.Movement, Elrenex.Core", moveComponentPrefab },
                { "Elrenex.Core.Component.Collision, Elrenex.Core", collisionComponentPrefab },
                { "Elrenex.Core.Component.CameraFilter, Elrenex.Core", cameraFilterComponentPrefab },
                { "Elrenex.Core.Component.MeshEffect, Elrenex.Core", meshEffectComponentPrefab },
                { "Elrenex.Core.Component.Sound, Elrenex.Core", soundComponentPrefab },
                { "Elrenex.Core.Component.Camera, Elrenex.Core", cameraPrefab },
                { "Elrenex.Core.Component.StreamObject, Elrenex.Core", streamObjectPrefab },
                { "Elrenex.Core.Component.Rotate, Elrenex.Core", rotatePrefab },
                { "Elrenex.Core.Component.TriggerEvent, Elrenex.Core", triggerEvent },
                { "Elrenex.Core.Component.Portal, Elrenex.Core", portalComponentPrefab },
                { "Elrenex.Core.Component.Grabbable, Elrenex.Core", grababbleComponentPrefab },
                { "Elrenex.Core.Component.Spawn, Elrenex.Core", spawnPointComponentPrefab },
                { "Elrenex.Core.Component.Terrain, Elrenex.Core", terrainComponentPrefab },
            };

            string type = (string)componentData["$type"];

            // Types missing from the table, such as Meta, spawn nothing and are not registered for
            // interest.
            if (components.TryGetValue(type, out NetworkObject component))
            {
                // In the callback, the child is parented and zeroed locally before it goes live,
                // so it appears at its root's origin.
                NetworkObject childComponentObject = NetworkRunner.Spawn(component, Vector3.zero, Quaternion.identity,
                    onBeforeSpawned:
                    (_, goChildComponent) =>
                    {
                        goChildComponent.transform.SetParent(roomObject);
                        goChildComponent.transform.localPosition = Vector3.zero;

                        ChildComponentNetworkBase childComponentController =
                            goChildComponent.GetComponent<ChildComponentNetworkBase>();

                        // Portal, spawn point and terrain objects have no controller and no event controller.
                        ChildComponentEventControllerBase eventController =
                            childComponentController.ChildComponentController?.EventController;

                        eventController?.SetChildComponentController(
                            childComponentController.ChildComponentController);
                        eventController?.SetEventMsgData(componentData);

                        // The component's own id and raw JSON go on the child so that it can set
                        // itself up from the layout data.
                        childComponentController.Id = componentData.Value<string>("id");
                        childComponentController.ComponentRawData = componentData;
                    });

                // Children are registered like roots, so clients under area-of-interest still
                // receive every component object.
                if (childComponentObject != null)
                {
                    string childComponentId = componentData.Value<string>("id");
                    RegisterRoomNetworkObjectForInterest(childComponentObject, childComponentId, type);
                }
            }
        }

        /// <summary>
        /// Spawns a stream object under the manager's transform, with its data set before spawn.
        /// </summary>
        public void SpawnStreamObject(StreamsManager parrentManager, StreamData streamData)
        {
            NetworkRunner.Spawn(streamPrefab, Vector3.zero, Quaternion.identity,
                onBeforeSpawned:
                (_, goChildComponent) =>
                {
                    goChildComponent.transform.SetParent(parrentManager.transform);
                    goChildComponent.GetComponent<StreamController>().StreamData = streamData;
                });
        }

        /// <summary>
        /// Spawns a video object under the controller's transform, with its data set before spawn.
        /// </summary>
        public void SpawnVideoObject(VideosManager parrentController, VideoData videoData)
        {
            NetworkRunner.Spawn(videoPrefab, Vector3.zero, Quaternion.identity,
                onBeforeSpawned:
                (_, goChildComponent) =>
                {
                    goChildComponent.transform.SetParent(parrentController.transform);
                    goChildComponent.GetComponent<VideoController>().VideoData = videoData;
                });
        }


        /// <summary>
        /// On the server, marks the room objects for the new player, then spawns a player definer
        /// owned by them. The avatar itself waits for the definer's loading event.
        /// </summary>
        private async void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
        {
            LogHelper.LogWarning($" ===>>> New player joined : {player.PlayerId}");

            // Clients do nothing here; player and definer spawning happen only on the server.
            if (runner.IsServer)
            {
                // Đánh dấu TẤT CẢ scene network object đã spawn là Always Interested
                // cho player mới join, để client vẫn thấy object khi AOI đang bật.
                foreach (NetworkObject spawnedRoomObject in _spawnedRoomObjects)
                {
                    MarkRoomObjectAlwaysInterested(
                        spawnedRoomObject,
                        player,
                        spawnedRoomObject ? spawnedRoomObject.Id.ToString() : "<null>",
                        spawnedRoomObject ? spawnedRoomObject.name : "<null>");
                }

                // The definer is owned by the joining player. Its listener is attached in the
                // pre-spawn callback, so it is in place before the object goes live.
                runner.Spawn(this._playerDefinerPrefab, Vector3.zero, Quaternion.identity,
                    player,
                    onBeforeSpawned:
                        (_a, go) =>
                        {
                            PlayerDefiner playerDefiner = go.GetComponent<PlayerDefiner>();

                            // Local function that captures runner and player, so each definer
                            // spawns the avatar for its own player.
                            void OnPlayerDefinerListener(bool isSpawnBot)
                            {
                                LogHelper.LogWarning($"[OnPlayerJoined] Spawn BOT [{isSpawnBot}]");

                                NetworkObject playerPrefab = _networkPlayerPrefab;

                                if (isSpawnBot)
                                {
                                    playerPrefab = _botPrefab;
                                }

                                // Called only when loading completes, so it uses the spawn points
                                // of the layout loaded by then.
                                Vector3 position = GetSpawnPoint();

                                NetworkObject go = runner.Spawn(playerPrefab,
                                    position: position,
                                    rotation: Quaternion.identity,
                                    inputAuthority: player);

                                // Dictionary.Add throws if this player already has an entry, so a
                                // second completion event for the same player does not reach the
                                // controller spawn below.
                                _spawnedPlayers.Add(player, go);

                                LogHelper.LogWarning(
                                    $"[OnPlayerJoined] Player spawned: {go.gameObject.name} with SpawnPoint: {position}");

                                // Spawn RemoteController
                                SpawnPlayerRemoteControllers(player, go.transform);
                            }

                            // Nothing here detaches the handler; it lives as long as the definer
                            // object.
                            playerDefiner.OnLoadingCompleted += OnPlayerDefinerListener;
                        });
            }
        }

        /// <summary>
        /// Despawns the player's avatar and forgets it. A player whose definer never finished
        /// loading has no entry, and nothing is despawned.
        /// </summary>
        private void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
        {
            LogHelper.LogWarning($" <<<=== A player left : {player.PlayerId}");

            if (_spawnedPlayers.TryGetValue(player, out NetworkObject humanObject))
            {
                runner.Despawn(humanObject);
                _spawnedPlayers.Remove(player);
            }
        }

        /// <summary>
        /// Set from the layout in OnLayoutModelLoaded and read by GetSpawnPoint.
        /// </summary>
        private List<Vector3> _spawnPoints = new List<Vector3>();

        /// <summary>
        /// Picks one stored spawn point uniformly at random, with the integer Range excluding its
        /// upper bound.
        /// </summary>
        private Vector3 GetSpawnPoint()
        {
            if (_spawnPoints.Count == 0)
            {
                // With no layout spawn points, players appear at (0, 6, 0).
                return Vector3.up * 6;
            }

            int spawnpoint = Random.Range(0, _spawnPoints.Count);

            return _spawnPoints[spawnpoint];
        }

        /// <summary>
        /// Stores the layout's list reference itself, so later changes to that list affect which
        /// spawn points are chosen.
        /// </summary>
        private void SetSpawnPointData(List<Vector3> positions)
        {
            _spawnPoints = positions;
        }
    }
}
