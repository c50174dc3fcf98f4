/*
 * Builds one locally defined scene entity from its EntityData. SetData registers the entity's
 * event controller with GameEventManager and attaches the entity to its parent, or queues it until
 * the parent exists. It then reads tags from the Meta component and either downloads an
 * addressable visual or uses an empty one. Once the visual exists, SetupVisual parents it here,
 * merges meshes for grabbable entities, and creates a child GameObject per component entry, adding
 * a type-specific controller where one exists. RunCombineMesh runs before CreateComponents,
 * because it fills the Mesh and IsContain* fields that the Collision and MeshEffect setups
 * receive.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Features.Sync;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.LocalObject
{
    /// <summary>
    /// One instance per local entity. The two processing managers are injected, while the presenter
    /// is looked up through the in-game lifetime scope singleton on every access.
    /// </summary>
    [Injectable(Scope.IN_GAME)]
    public class ParentLocalObjectController : MonoBehaviour
    {
        [Inject]
        private ProcessingManagerForDownload _processingManager;
        [Inject]
        private ProcessingManagerForComponent _processingManagerForComponent;

        /// <summary>
        /// Resolved through InGameLifeTimeScope.Instance on each read, so that scope must exist
        /// whenever SetData, the parenting logic or OnDestroy run.
        /// </summary>
        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        
        /// <summary>
        /// Entity id taken in SetData. OnDestroy uses it to remove this object from
        /// GameEventManager and ProcessingManagerForComponent, and the download logs include it.
        /// </summary>
        private string _id;
        
        /// <summary>
        /// Root of the loaded visual. Once it is set, later SetupVisual calls return early, so only
        /// the first visual is kept.
        /// </summary>
        private Transform _visual;

        /// <summary>
        /// Only ever set to true, by CreateComponents, when a component type is listed in
        /// Constant.ListComponentNeedCombineMesh.
        /// </summary>
        public bool IsNeedCombineMesh { set; get; }
        
        private ParentObjectEventController _parentObjectEventController;
        
        // ------------- For Setup Component ------------- \\
        public bool IsContainMesh;
        /// <summary>
        /// Mesh-source flags filled by RunCombineMesh; each branch that finds renderers sets
        /// exactly one of them true, and all three are passed to the Collision and MeshEffect
        /// controllers.
        /// </summary>
        public bool IsContainSkinnedMesh;
        
        //GO SkinnedMesh Renderer (If don't have 
        public bool IsContainGOSkinnedMesh;
        /// <summary>
        /// Merged static or skinned mesh produced by RunCombineMesh; stays null when no combine ran
        /// or when none of its mesh branches applied.
        /// </summary>
        public Mesh Mesh;
        /// <summary>
        /// Set only in the single-SkinnedMeshRenderer case, to the visual's first direct child.
        /// </summary>
        public GameObject GOSkinnedMeshRenderer;
        
        public Animation Animation;
        
        /// <summary>
        /// Runs as soon as the component is added, so the trigger box and the event controller
        /// exist before SetData registers that controller.
        /// </summary>
        private void Awake()
        {
            CreateBoxForAreaDetector();
            
            _parentObjectEventController = gameObject.AddComponent<ParentObjectEventController>();
        }

        /// <summary>
        /// Adds a trigger BoxCollider of 0.01 units per side, giving the object a near-point
        /// collider for trigger checks.
        /// </summary>
        private void CreateBoxForAreaDetector()
        {
            var col = gameObject.AddComponent<BoxCollider>();
            Vector3 scale = Vector3.one * 0.01f;
            
            col.size = scale;
            col.isTrigger = true;
        }
        
        /// <summary>
        /// Entry point after creation. Registration comes first so GameEventManager can resolve
        /// this object by id; parenting may then attach queued children; when a resource is
        /// present, the visual finishes later, asynchronously.
        /// </summary>
        public void SetData(EntityData localObject)
        {
            gameObject.name = localObject.Name;
            _id = localObject.Id;
            
            // The same event controller is added to the test list and registered under _id.
            _inGamePresenter.GetManager<GameEventManager>().RegisterObjectForTest(_parentObjectEventController);
            _inGamePresenter.GetManager<GameEventManager>().RegisterObject(_id, _parentObjectEventController);
            
            SetParentForLocalEnvironment(localObject.ToSceneObject());
            
            LoadVisual(localObject);
        }

        /// <summary>
        /// With a resource, the visual arrives later through the download callback; without one, an
        /// empty GameObject becomes the visual at once. Either way, tags and id reach the event
        /// controller immediately, before the visual exists.
        /// </summary>
        private void LoadVisual(EntityData localObject)
        {
            if (localObject.Resource != null)
            {
                var key = localObject.Resource.key;
                var version = localObject.Resource.version;

                Debug.Log($"[DownloadAddressable] LoadVisual Starting download for asset: {key}, version: {version}");

                CreateRequestDownloadData(version, key, localObject.Components);
            }
            else
            {
                LogHelper.LogWarning(
                    $"[EntitiesRootLoad/Local] Local entity has no resource id={localObject.Id} name={localObject.Name}. Creating empty visual.");
                GameObject goVisual = new GameObject();
                SetupVisual(goVisual, localObject.Components);
            }

            LoadObjectInfo(localObject);
        }

        /// <summary>
        /// Collects the string values of the Meta component's "tags" array; with no Meta component,
        /// the controller receives an empty list. Only the first Meta entry is read.
        /// </summary>
        private void LoadObjectInfo(EntityData objectInfo)
        {
            
            var localObjectData = objectInfo.ToSceneObject();
            List<string> tags = new List<string>();
            
            // Matches the exact "$type" string, so a Meta type written with another assembly name
            // is not found here.
            var metaComponent = localObjectData.components.FirstOrDefault(item => (string)item["$type"] == "Elrenex.Core.Component.Meta, Elrenex.Core");
            

            if(metaComponent != null)
            {
                foreach (var tag in metaComponent.Value<JArray>("tags"))
                {
                    tags.Add(tag.ToString());
                }
            }
            
            _parentObjectEventController.SetTags(tags);
            _parentObjectEventController.SetObjectId(objectInfo.Id);
        }
        
        /// <summary>
        /// async void: SetData does not wait for it, and exceptions here do not return to the
        /// caller. DownloadAddressable yields a job id, and the handler filters
        /// OnAddressableSpawned events by that id, so results for other objects are ignored.
        /// </summary>
        private async void CreateRequestDownloadData(string version, string addressableKey, JObject[] components)
        {
            if (string.IsNullOrEmpty(addressableKey))
            {
                LogHelper.LogWarning(
                    $"[EntitiesRootLoad/Local] Empty addressable key id={_id} object={gameObject.name} version={version}.");
                return;
            }

            var goId = await _processingManager.DownloadAddressable<GameObject>(version, addressableKey);
            // Declared as null first so the lambda can capture its own variable and unsubscribe
            // itself.
            Action<AddressableSpawnResult> onAddressableSpawned = null;
            onAddressableSpawned = result =>
            {
                // Success for this job: the status moves to ComponentCreated, components are built
                // on the spawned visual, the status becomes Completed, and the handler detaches,
                // so this runs at most once.
                if (result.IsSuccessMatch(goId))
                {
                    var goVisual = result.GoVisual;
                    _processingManagerForComponent.UpdateStatus(goId.ToString(), addressableKey, WorldObjectStatus.ComponentCreated);
                
                    SetupVisual(goVisual, components);
                
                    _processingManagerForComponent.UpdateStatus(goId.ToString(), addressableKey, WorldObjectStatus.Completed);
                    
                    _processingManager.OnAddressableSpawned -= onAddressableSpawned;
                    
                    return;
                }

                // Same job id but not a success match: logs and detaches without building
                // anything, so the entity keeps no visual.
                if (result.GameObjectID == goId)
                {
                    LogHelper.LogError(
                        $"[EntitiesRootLoad/Local] Visual spawn result failed id={_id} object={gameObject.name} jobId={goId} key={addressableKey} catalog={result.CatalogAlias} resultKey={result.Key} success={result.IsSuccess} visual={(result.GoVisual ? result.GoVisual.name : "<null>")}");
                    _processingManager.OnAddressableSpawned -= onAddressableSpawned;
                }
            };
            _processingManager.OnAddressableSpawned += onAddressableSpawned;
        }
        
        /// <summary>
        /// Order matters: _visual must be stored before RunCombineMesh, which reads it, and the
        /// combine must come before CreateComponents, because Collision and MeshEffect take the
        /// Mesh and the flags it sets.
        /// </summary>
        private void SetupVisual(GameObject goVisual, JObject[] localObjectComponents)
        {
            if (_visual)
            {
                return;
            }

            goVisual.name = "Visual";
            // worldPositionStays false keeps the visual's local position, rotation and scale
            // relative to this object.
            goVisual.transform.SetParent(transform, false);

            _visual = goVisual.transform;
            
            LogMeshSnapshot("Local.SetupVisual.BeforeClientCombine", goVisual);
            // Mesh merging runs only for entities that have a Grabbable component.
            if (_visual != null & IsGrabbableComponent(localObjectComponents))
            {
                RunCombineMesh();
            }
            
            CreateComponents(localObjectComponents);
            // Scans every renderer under the visual, including inactive ones.
            RefreshUnityGltfPbrGraphMaterials(_visual);
        }

        /// <summary>
        /// Returns true as soon as any entry's "$type" equals the Grabbable type exactly, and false
        /// for an empty array.
        /// </summary>
        private bool IsGrabbableComponent(JObject[] localObjectComponents)
        {
            foreach (var component in localObjectComponents)
            {
                var componentType = (string)component["$type"];
                if(componentType.Equals("Elrenex.Core.Component.Grabbable, Elrenex.Core"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks every Renderer under the root, including inactive ones, and passes its shared
        /// materials on; a null root does nothing.
        /// </summary>
        private static void RefreshUnityGltfPbrGraphMaterials(Transform visualRoot)
        {
            if (visualRoot == null)
            {
                return;
            }

            var renderers = visualRoot.GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < renderers.Length; i++)
            {
                // sharedMaterials are the material assets themselves, so a shader change reaches
                // every renderer that uses them.
                RefreshUnityGltfPbrGraphMaterials(renderers[i].sharedMaterials);
            }
        }

        /// <summary>
        /// Skips null materials and any material whose shader name does not start with
        /// "UnityGLTF/PBRGraph" (ordinal, case-sensitive).
        /// </summary>
        private static void RefreshUnityGltfPbrGraphMaterials(Material[] materials)
        {
            for (var i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                if (!IsUnityGltfPbrGraphMaterial(material))
                {
                    continue;
                }

                RebindUnityGltfPbrGraphShader(material);
            }
        }

        private static bool IsUnityGltfPbrGraphMaterial(Material material)
        {
            return material != null
                && material.shader != null
                && material.shader.name.StartsWith("UnityGLTF/PBRGraph", StringComparison.Ordinal);
        }

        /// <summary>
        /// Looks up a shader of the same name with Shader.Find and assigns it, so the material
        /// points at the shader Unity resolves by that name; if none is found, the material keeps
        /// its current shader.
        /// </summary>
        private static void RebindUnityGltfPbrGraphShader(Material material)
        {
            var localShader = Shader.Find(material.shader.name);
            if (localShader == null)
            {
                return;
            }

            material.shader = localShader;
        }

        /// <summary>
        /// Uses the _id from SetData; if SetData never ran, null is passed to both removals.
        /// </summary>
        private void OnDestroy()
        {
            _inGamePresenter.GetManager<GameEventManager>().RemoveObject(_id);
            _processingManagerForComponent.RemoveObject(_id);
        }
        
        /// <summary>
        /// Three steps. A root entity (empty parentId) is moved to the world origin. A child is
        /// attached to its parent if GameEventManager already knows that parent, and is otherwise
        /// queued under the parent's id. Finally, any objects already queued waiting for this
        /// entity's id are attached under it, and their queue entry is cleared.
        /// </summary>
        private void SetParentForLocalEnvironment(SceneObject environmentObjectData)
        {
            if (string.IsNullOrEmpty(environmentObjectData.parentId))
            {
                gameObject.transform.position = new Vector3(0, 0, 0);
            }
            
            if (!string.IsNullOrEmpty(environmentObjectData.parentId))
            {
                if (_inGamePresenter.GetManager<GameEventManager>().GetObjectById(environmentObjectData.parentId, out var parent))
                {
                    // Setting transform.parent keeps the current world position, rotation and
                    // scale.
                    gameObject.transform.parent = parent.gameObject.transform;
                }
                else
                {
                    // The parent is not registered yet; queuing lets the parent's own run of this
                    // method attach this object later.
                    _inGamePresenter.GetManager<GameEventManager>().RegisterLocalObjectSetParent(environmentObjectData.parentId, this);
                }
            }
            
            // The other half of the queue: children that were set up before this entity.
            if (_inGamePresenter.GetManager<GameEventManager>().GetListStaticsObjectById(environmentObjectData.id, out var listStaticObjectById))
            {
                foreach (var item in listStaticObjectById)
                {
                    item.gameObject.transform.parent = gameObject.transform;
                }
                
                _inGamePresenter.GetManager<GameEventManager>().RemoveListNetObjectByIdInQueueNetObjectSetParent(environmentObjectData.id);
            }
        }
        
        /// <summary>
        /// Every entry except the exact Meta type gets a child object. A type listed in
        /// Constant.ListComponentNeedCombineMesh also sets IsNeedCombineMesh; this runs after
        /// RunCombineMesh, so it does not affect that call.
        /// </summary>
        private void CreateComponents(JObject[]  components)
        {
            foreach (var component in components)
            {
                //Local object no need to check this
                var type = (string)component["$type"];
                
                if (!type.Equals("Elrenex.Core.Component.Meta, Elrenex.Core"))
                {
                    if (Constant.ListComponentNeedCombineMesh.Contains(type))
                    {
                        IsNeedCombineMesh = true;
                    }
                    
                    SetupComponent(component);
                }
            }
        }
        
        /// <summary>
        /// Creates a child GameObject per component, names it from the type, attaches an event
        /// component and a type-specific controller, then registers that controller under the
        /// component's "id". The child is created before the Meta check, so a Meta type is created
        /// and then destroyed.
        /// </summary>
        private void SetupComponent(JObject componentData)
        {
            var type = (string)componentData["$type"];

            var goChildComponent = new GameObject();
            goChildComponent.transform.SetParent(transform,  false);
            
            if (!string.IsNullOrEmpty(type))
            {
                var words = type.Split('.');
                // Example: "Elrenex.Core.Component.Transform, Elrenex.Core" splits on dots into
                // five parts. Part 3 is "Transform, Elrenex", which trims to "Transform" and
                // gives the name "Transform Component". Types with fewer than four dots keep the
                // default object name.
                if (words.Length > 4)
                {
                    var tempComponentName = words[3];
                    if (tempComponentName.Contains(", Elrenex"))
                    {
                        tempComponentName = tempComponentName.Replace(", Elrenex", "");
                    }
                    goChildComponent.name = tempComponentName + " Component";
                }
            }

            // Substring check: any type whose text contains "Meta" is discarded here, including
            // types that CreateComponents let through.
            if (!string.IsNullOrEmpty(type) && type.Contains("Meta"))
            {
                Destroy(goChildComponent);
                return;
            }
            
            // Normalizes the assembly part, so the switch labels, which all end in ",
            // Elrenex.Core", also match types whose assembly ends in ".Component".
            type = RemoveComponentSuffix(type);
            
            // The event component is added and given the raw JSON before the type-specific
            // controller exists; its link to that controller is set after the switch.
            var childEventController = GameEventManager.AddEventComponent(goChildComponent, type);
            
            childEventController.SetEventMsgData(componentData);

            switch (type)
            {
                case "Elrenex.Core.Component.Transform, Elrenex.Core":
                    SetupTransformComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.VFX, Elrenex.Core":
                    SetVFXComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.Animation, Elrenex.Core":
                    SetAnimationComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.LightProperty, Elrenex.Core":
                    SetLightComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.LightBeam, Elrenex.Core":
                    SetLightBeamComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.Movement, Elrenex.Core":
                    SetMovementComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.Collision, Elrenex.Core":
                    SetCollisionComponentData(goChildComponent, componentData, Mesh, IsContainMesh, IsContainSkinnedMesh, IsContainGOSkinnedMesh, GOSkinnedMeshRenderer, _visual);
                    break;
                case "Elrenex.Core.Component.CameraFilter, Elrenex.Core":
                    SetupCameraFilterComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.MeshEffect, Elrenex.Core":
                    SetMeshEffectComponentData(goChildComponent, componentData, Mesh, IsContainMesh, IsContainSkinnedMesh, IsContainGOSkinnedMesh, GOSkinnedMeshRenderer, _visual);
                    break;
                case "Elrenex.Core.Component.Sound, Elrenex.Core":
                    SetupSoundComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.Camera, Elrenex.Core":
                    SetupCameraComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.StreamObject, Elrenex.Core":
                    SetupStreamComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.Rotate, Elrenex.Core":
                    SetupRotateComponent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.TriggerEvent, Elrenex.Core":
                    SetupTriggerEvent(goChildComponent, componentData);
                    break;
                case "Elrenex.Core.Component.Grabbable, Elrenex.Core":
                    SetupGrabbableComponent(goChildComponent, componentData);
                    break;
                // Spawn, Terrain, LightBeam and unknown types get only the child object and its
                // event component.
                case "Elrenex.Core.Component.Spawn, Elrenex.Core":
                    break;
                case "Elrenex.Core.Component.Terrain, Elrenex.Core":
                    break;
                default:
                    break;
            }

            // Runs only when a controller derived from ChildComponentControllerBase sits on the
            // child: it is linked to the event component, seeded with the full JSON, and
            // registered under the "id" value.
            if (goChildComponent.TryGetComponent(out ChildComponentControllerBase childComponentController))
            {
                childEventController.SetChildComponentController(childComponentController);
                var idComponent = componentData.Value<string>("id");
                childComponentController.SetDefaultData(componentData);
                childComponentController.RegisterComponent(idComponent);
            }
        }
        
        /// <summary>
        /// "Elrenex.Core.Component.Transform.Component, Elrenex.Core.Component"; Alignment Component2ObjectComponentType
        /// "Elrenex.Core.Component.Transform"; Alignment Component2ObjectComponentType
        /// </summary>
        public static string RemoveComponentSuffix(string type)
        {
            // Null, empty and whitespace-only input is returned as is.
            if (string.IsNullOrWhiteSpace(type))
                return type;

            // Only a "type, assembly" pair is rewritten. For example,
            // "Elrenex.Core.Component.Transform, Elrenex.Core.Component" becomes
            // "Elrenex.Core.Component.Transform, Elrenex.Core". Strings with no comma or more
            // than one comma come back unchanged.
            var parts = type.Split(',');
            if (parts.Length != 2)
                return type; // không đúng format FQTN

            // Both parts are trimmed, so spacing is normalized too: "A.B , Elrenex.Core" becomes
            // "A.B, Elrenex.Core".
            var namespacePart = parts[0].Trim();
            var assemblyPart = parts[1].Trim();

            // Bỏ ".Component" khi nó nằm cuối assembly
            if (assemblyPart.EndsWith(".Component"))
                assemblyPart = assemblyPart.Substring(0, assemblyPart.Length - ".Component".Length);

            return $"{namespacePart}, {assemblyPart}";
        }
        
        private void SetupCameraComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<CameraComponentController>();
            var data = JsonConvert.DeserializeObject<CameraComponentSyncData>(componentData.ToString());
            component.SetCameraData(data, _visual);
        }

        private void SetAnimationComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<AnimationComponentController>();
            var data = JsonConvert.DeserializeObject<AnimationComponentSyncData>(componentData.ToString());
            
            
            // The trigger command reads the raw JObject, while the animation data uses the typed
            // copy and the visual root.
            component.SetDefaultTriggerCommand(componentData);
            component.SetAnimationComponentData(_visual, data);
        }
        
        private void SetupRotateComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<RotateComponentController>();
            var data = JsonConvert.DeserializeObject<RotateComponentSyncData>(componentData.ToString());
            // Receives this entity's transform, not the child's.
            component.SetupRotateComponent(this.transform, data);
        }
        
        private void SetMovementComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<MovementComponentController>();
            var data = JsonConvert.DeserializeObject<MovementComponentSyncData>(componentData.ToString());
            component.SetMovementData(data);
        }
        
        private void SetVFXComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<VfxComponentController>();
            // An Injector is added next to the VFX and Sound controllers only.
            goChildComponent.AddComponent<Injector>();
            var data = JsonConvert.DeserializeObject<VFXComponentSyncData>(componentData.ToString());
            component.SetVfxData(data);
        }
        
        private void SetupTransformComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<TransformComponentController>();
            var data = JsonConvert.DeserializeObject<TransformSyncData>(componentData.ToString());
            // Given this entity's transform rather than the child holder's.
            component.SetTransformData(transform, data);
        }
        
        private void SetupCameraFilterComponent(GameObject goChildComponent, JObject componentData)
        {
            var controller = goChildComponent.AddComponent<CameraFilterComponentController>();
            var data = JsonConvert.DeserializeObject<CameraFilterComponentSyncData>(componentData.ToString());
            controller.SetupCameraFilter(data, _visual);
        }

        private void SetLightComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<LightComponentController>();
            var data = JsonConvert.DeserializeObject<LightComponentSyncData>(componentData.ToString());
            component.SetLightData(data,  _visual);
        }

        private void SetLightBeamComponent(GameObject goChildComponent, JObject componentData)
        {
        }

        private void SetMeshEffectComponentData(GameObject goChildComponent, JObject componentData, Mesh mesh, bool isContainMesh, bool isContainSkinMesh, bool isContainGOSkinnedMesh, GameObject goSkinnedMeshRenderer, Transform visual)
        {
            var component = goChildComponent.AddComponent<MeshEffectComponentController>();
            var data = JsonConvert.DeserializeObject<MeshEffectComponentSyncData>(componentData.ToString());
            component.SetMeshEffectComponentData(data, mesh, isContainMesh, isContainSkinMesh, isContainGOSkinnedMesh, goSkinnedMeshRenderer, visual);
        }

        private void SetupSoundComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<SoundComponentController>();
            goChildComponent.AddComponent<Injector>();
            // Any exception from deserialization or setup is caught and logged, and the
            // SoundComponentController stays attached without its data.
            try
            {
                var data = JsonConvert.DeserializeObject<SoundComponentSyncData>(componentData.ToString());
                component.SetDefaultTriggerCommand(componentData);
                component.SetSoundDataDefault(data, _visual);
            }
            catch (Exception e)
            {
                Debug.Log("[SetupSoundComponent] :" + e);
            }
        }
        
        private void SetupStreamComponent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<StreamComponentController>();
            var data = JsonConvert.DeserializeObject<StreamObjectComponentSyncData>(componentData.ToString());
            // The static setup is called before the default stream data is applied.
            component.SetupStreamStaticComponent();
            component.SetStreamDataDefault(data, _visual);
        }
        
        private void SetCollisionComponentData(GameObject goChildComponent, JObject componentData, Mesh mesh, bool isContainMesh, bool isContainSkinMesh, bool isContainGOSkinnedMesh, GameObject goSkinnedMeshRenderer , Transform visual)
        {
            var component = goChildComponent.AddComponent<CollisionComponentController>();
            var data = JsonConvert.DeserializeObject<CollisionComponentSyncData>(componentData.ToString());
            component.SetupCollision(data, gameObject.transform, mesh, isContainMesh, isContainSkinMesh, isContainGOSkinnedMesh, goSkinnedMeshRenderer, visual);
        }

        private void SetupGrabbableComponent(GameObject goChildComponent, JObject componentData)
        {
            // Unlike the other helpers, this one puts its controller on the entity object itself,
            // not on goChildComponent.
            var component = gameObject.AddComponent<GrabbableComponentController>();
            var data = JsonConvert.DeserializeObject<GrabbableComponentSyncData>(componentData.ToString());
            component.SetupGrabbable(data , _visual);
        }
        
        private void SetupTriggerEvent(GameObject goChildComponent, JObject componentData)
        {
            var component = goChildComponent.AddComponent<TriggerEventComponentController>();
            var data = JsonConvert.DeserializeObject<TriggerEventComponentSyncData>(componentData.ToString());
            component.Setup(data);
        }

        /// <summary>
        /// Precondition: _visual is set, since it is dereferenced right after logging. A convex
        /// MeshCollider is added to the visual first. If active MeshFilters exist, they are merged,
        /// and the result becomes both the collider mesh and Mesh. Otherwise, one
        /// SkinnedMeshRenderer marks the GO-skinned case, several are merged through a callback,
        /// and none leaves the collider without a mesh and the flags unchanged.
        /// </summary>
        public void RunCombineMesh()
        {
            LogMeshSnapshot("Local.RunCombineMesh.Before", _visual ? _visual.gameObject : null);
            var col = _visual.gameObject.AddComponent<MeshCollider>();
            col.convex = true;

            // GetComponentsInChildren without true, so inactive children are not counted.
            var meshFilters = _visual.GetComponentsInChildren<MeshFilter>();
            
            if (meshFilters.Length == 0)
            {
                var skinnedMeshRenderer  = _visual.GetComponentsInChildren<SkinnedMeshRenderer>();

                if (skinnedMeshRenderer.Length == 1)
                {
                    IsContainMesh = false;
                    IsContainSkinnedMesh = false;
                    IsContainGOSkinnedMesh = true;
                    // Stores the visual's first direct child as the skinned object.
                    GOSkinnedMeshRenderer = _visual.transform.GetChild(0).gameObject;
                }
                else if (skinnedMeshRenderer.Length > 1)
                {
                    // The flags and Mesh are set inside the callback, so they change only when the
                    // helper invokes it.
                    GlobalHelper.CombineMeshesBySkinnedMeshRenderer(_visual.gameObject, mesh =>
                    {
                        IsContainMesh = false;
                        IsContainSkinnedMesh = true;
                        IsContainGOSkinnedMesh = false;
                        Mesh = new Mesh();
                        Mesh = mesh;
                    });
                }
            }
            else
            {
                // Item1 of the helper's tuple is the merged mesh, used for both the collider and
                // Mesh.
                var tupleVfx = GlobalHelper.MeshCombiner(meshFilters);

                col.sharedMesh = tupleVfx.Item1;
                Mesh = tupleVfx.Item1;
                IsContainMesh = true;
                IsContainSkinnedMesh = false;
                IsContainGOSkinnedMesh = false;
                LogMeshSnapshot("Local.RunCombineMesh.After", _visual ? _visual.gameObject : null);
            }
        }

        /// <summary>
        /// Builds a text report for every MeshFilter under root, including inactive ones: hierarchy
        /// path, mesh name and id, submesh, vertex and index counts, material count, renderer state
        /// and bounds, followed by the SkinnedMeshRenderer count. A null root logs a warning
        /// instead.
        /// </summary>
        private static void LogMeshSnapshot(string stage, GameObject root)
        {
            if (root == null)
            {
                Debug.LogWarning($"[MeshCombineTrace] {stage} root=<null>");
                return;
            }

            var sb = new StringBuilder(2048);
            sb.AppendLine($"[MeshCombineTrace] {stage} root={root.name}");

            var meshFilters = root.GetComponentsInChildren<MeshFilter>(true);
            sb.AppendLine($"  MeshFilters={meshFilters.Length}");
            for (var i = 0; i < meshFilters.Length; i++)
            {
                var meshFilter = meshFilters[i];
                var mesh = meshFilter != null ? meshFilter.sharedMesh : null;
                var renderer = meshFilter != null ? meshFilter.GetComponent<MeshRenderer>() : null;
                // Without a MeshRenderer, the bounds stay at default, with zero center and size.
                var bounds = renderer != null ? renderer.bounds : default;
                var indexCount = 0;
                if (mesh != null)
                {
                    // Index counts add up across submeshes: two submeshes of 36 and 12 indices
                    // give indices=48. The cast narrows the uint returned by GetIndexCount.
                    for (var submeshIndex = 0; submeshIndex < mesh.subMeshCount; submeshIndex++)
                    {
                        indexCount += (int)mesh.GetIndexCount(submeshIndex);
                    }
                }

                sb.AppendLine(
                    $"  MF[{i}] path={GetHierarchyPath(meshFilter != null ? meshFilter.transform : null)} " +
                    $"mesh={(mesh != null ? mesh.name : "<null>")} meshId={(mesh != null ? mesh.GetInstanceID() : 0)} " +
                    $"subMeshes={(mesh != null ? mesh.subMeshCount : 0)} vertices={(mesh != null ? mesh.vertexCount : 0)} indices={indexCount} " +
                    $"materials={(renderer != null && renderer.sharedMaterials != null ? renderer.sharedMaterials.Length : 0)} " +
                    $"rendererEnabled={(renderer != null && renderer.enabled)} boundsCenter={bounds.center} boundsSize={bounds.size}");
            }

            var skinnedRenderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            sb.AppendLine($"  SkinnedMeshRenderers={skinnedRenderers.Length}");
            for (var i = 0; i < skinnedRenderers.Length; i++)
            {
                var renderer = skinnedRenderers[i];
                var mesh = renderer != null ? renderer.sharedMesh : null;
                var bounds = renderer != null ? renderer.bounds : default;
            }
        }

        /// <summary>
        /// Climbs from the transform to the scene root, pushing each name; the stack returns them
        /// root first, so Root &gt; Visual &gt; Body gives "Root/Visual/Body".
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null)
            {
                return "<null>";
            }

            var stack = new Stack<string>();
            var current = transform;
            while (current != null)
            {
                stack.Push(current.name);
                current = current.parent;
            }

            return string.Join("/", stack.ToArray());
        }
        
    }
}
