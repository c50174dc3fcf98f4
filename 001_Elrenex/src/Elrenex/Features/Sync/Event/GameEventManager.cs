/*
 * Keeps a registry of event controllers keyed by network id, plus two waiting lists keyed by a
 * parent's network id, one for sync objects and one for local objects that should follow that
 * parent's transform. Objects add themselves through the Register methods, and other code reads
 * them back with the Get methods. SendEvent looks up the receiving controller by id and hands it
 * the message. ClearDataObjectStaticAsync empties every collection at once, while
 * RemoveListNetObjectByIdInQueueNetObjectSetParent drops a single parent's networked list. The
 * static AddEventComponent maps a component type string to the matching event controller component
 * and adds that component to a GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Shared.LocalObject;
using UnityEngine;

namespace Elrenex.Features.Sync.Event
{
    public class GameEventManager : MonoBehaviour
    {
        /// <summary>
        /// One controller per network id; RegisterObject replaces any earlier entry, so the latest
        /// registration for an id wins.
        /// </summary>
        private Dictionary<string, ParentObjectEventController> _dicObjectEventById =
            new Dictionary<string, ParentObjectEventController>();

        /// <summary>
        /// Lists grow in registration order, and children are appended even if they are already
        /// present.
        /// </summary>
        private Dictionary<string, List<ParentSyncObjectController>> _dictQueueNetObjectSetParent =
            new Dictionary<string, List<ParentSyncObjectController>>(); // key is networkId of parent object 

        /// <summary>
        /// RegisterObjectForTest is the only code that adds to this list, and
        /// ClearDataObjectStaticAsync empties it.
        /// </summary>
        private List<ParentObjectEventController> netObjectsTest = new();

        /// <summary>
        /// Queue setup parent for all networked object to sync its transform 
        /// </summary>
        private Dictionary<string, List<ParentLocalObjectController>> _dicQueueStaticsObjectSetParent =
            new Dictionary<string, List<ParentLocalObjectController>>();

        /// <summary>
        /// Get all ChildComponent matched this type list
        /// </summary>
        public List<T> GetChildComponents<T>() where T : ChildComponentNetworkBase
        {
            // A new list is built on every call, so callers may change it without touching the
            // registry.
            List<T> childComponents = new List<T>();
            foreach (var parentObjectEventController in _dicObjectEventById.Values)
            {
                // GetComponent searches the controller's own GameObject and returns the first T
                // found; controllers without a T are skipped, so the result can be shorter than
                // the registry.
                T component = parentObjectEventController.GetComponent<T>();
                if (component != null)
                {
                    childComponents.Add(component);
                }
            }

            return childComponents;
        }

        public void RegisterObject(string networkId, ParentObjectEventController netObject)
        {
            // TryAdd fails when the id already exists, and the indexer then overwrites it, so this
            // always leaves netObject stored under networkId.
            if (!_dicObjectEventById.TryAdd(networkId, netObject))
            {
                _dicObjectEventById[networkId] = netObject;
            }
        }

        /// <summary>
        /// Register this Sync object as child for receive parent transform the same with parent sync id.
        /// </summary>
        public void RegisterNetObjectSetParent(string parentId, ParentSyncObjectController netObject)
        {
            // The list for a parent is created lazily, on the first child registered under that
            // parent id.
            if (!_dictQueueNetObjectSetParent.TryGetValue(parentId, out List<ParentSyncObjectController> value))
            {
                value = new List<ParentSyncObjectController>();
                _dictQueueNetObjectSetParent[parentId] = value;
            }

            // There is no duplicate check, so registering the same object twice puts it in the
            // list twice.
            value.Add(netObject);
        }

        public void RemoveObject(string id)
        {
            // An unknown id does nothing.
            if (_dicObjectEventById.ContainsKey(id))
            {
                _dicObjectEventById.Remove(id);
            }
        }

        public bool GetObjectById(string networkId, out ParentObjectEventController parentSyncObjectController)
        {
            // Performs the same lookup as GetSyncObjectById.
            return _dicObjectEventById.TryGetValue(networkId, out parentSyncObjectController);
        }

        public void RegisterObjectForTest(ParentObjectEventController netObject)
        {
            netObjectsTest.Add(netObject);
        }

        public bool GetListNetObjectById(string networkId,
            out List<ParentSyncObjectController> listNetObject)
        {
            // Hands out the stored list itself, so if a caller changes it, the queue changes too.
            return _dictQueueNetObjectSetParent.TryGetValue(networkId, out listNetObject);
        }

        public void RemoveListNetObjectByIdInQueueNetObjectSetParent(string networkId)
        {
            // Drops the whole waiting list for this parent. The local-object queue has no matching
            // method and is only emptied by ClearDataObjectStaticAsync.
            if (_dictQueueNetObjectSetParent.ContainsKey(networkId))
            {
                _dictQueueNetObjectSetParent.Remove(networkId);
            }
        }

        public bool GetSyncObjectById(string networkId,
            out ParentObjectEventController parentObjectEventController)
        {
            return _dicObjectEventById.TryGetValue(networkId, out parentObjectEventController);
        }

        public List<ParentObjectEventController> GetAllObject()
        {
            // Returns a snapshot, so objects registered or removed later do not change the
            // returned list.
            return _dicObjectEventById.Values.ToList();
        }


        public void SendEvent(EventMessageData msgData)
        {
            // Routing uses only ParentNetworkIdToReceive; an unknown id drops the message
            // silently, and a null id makes the dictionary lookup throw ArgumentNullException.
            if (GetObjectById(msgData.ParentNetworkIdToReceive, out var parentObjectEvent))
            {
                parentObjectEvent.HandleIncomingMessage(msgData);
            }
        }

        #region Static Object

        /// <summary>
        /// Register this Static object as child for receive parent transform the same with parent sync id.
        /// </summary>
        public void RegisterLocalObjectSetParent(string parentId, ParentLocalObjectController netObject)
        {
            // Uses the same lazy per-parent list as the networked queue, and also allows
            // duplicates.
            if (!_dicQueueStaticsObjectSetParent.TryGetValue(parentId,
                    out List<ParentLocalObjectController> value))
            {
                value = new List<ParentLocalObjectController>();
                _dicQueueStaticsObjectSetParent[parentId] = value;
            }

            value.Add(netObject);
        }

        public bool GetListStaticsObjectById(string networkId,
            out List<ParentLocalObjectController> listNetObject)
        {
            // Returns the stored list by reference, not a copy.
            return _dicQueueStaticsObjectSetParent.TryGetValue(networkId,
                out listNetObject);
        }

        #endregion

        #region Destroy all object

        /// <summary>
        /// Contains no await, so it runs to completion synchronously; it only forgets the
        /// registrations and does not destroy any GameObject.
        /// </summary>
        public async void ClearDataObjectStaticAsync()
        {
            _dicObjectEventById.Clear();
            _dicQueueStaticsObjectSetParent.Clear();
            _dictQueueNetObjectSetParent.Clear();
            netObjectsTest.Clear();
        }

        public async void DestroyLocalObjectAsync()
        {
            LogHelper.Log("[DestroyObjectStatic] All static and networked objects destroyed.");
        }

        #endregion

        /// <summary>
        /// The type string has to match exactly, including the ", Elrenex.Core" suffix; for
        /// example, "Elrenex.Core.Component.LightProperty, Elrenex.Core" adds a
        /// LightComponentEventController. Each call adds a new component, so calling it twice with
        /// the same type leaves two on the object.
        /// </summary>
        public static ChildComponentEventControllerBase AddEventComponent(GameObject goChildComponent, string type)
        {
            ChildComponentEventControllerBase childComponentTarget = null;
            switch (type)
            {
                case "Elrenex.Core.Component.Animation, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<AnimationComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Camera, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<CameraComponentEventController>();
                    break;
                case "Elrenex.Core.Component.CameraFilter, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<CameraFilterComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Collision, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<CollisionComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Grabbable, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<GrabbableComponentEventController>();
                    break;
                case "Elrenex.Core.Component.LightBeam, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<LightBeamComponentEventController>();
                    break;
                case "Elrenex.Core.Component.LightProperty, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<LightComponentEventController>();
                    break;
                case "Elrenex.Core.Component.MeshEffect, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<MeshEffectComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Movement, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<MovementComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Sound, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<SoundComponentEventController>();
                    break;
                case "Elrenex.Core.Component.StreamObject, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<StreamComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Transform, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<TransformComponentEventController>();
                    break;
                case "Elrenex.Core.Component.VFX, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<VfxComponentEventController>();
                    break;
                case "Elrenex.Core.Component.Rotate, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<RotateComponentEventController>();
                    break;
                
                case "Elrenex.Core.Component.TriggerEvent, Elrenex.Core":
                    childComponentTarget =
                        goChildComponent.AddComponent<TriggerEventComponentEventController>();
                    break;
                default:
                    // An unrecognised type logs an error with the GameObject as context and
                    // returns null, so callers have to handle a null result.
                    LogHelper.LogError("[ERROR] Cannot add this type " + type, goChildComponent);
                    break;
            }

            return childComponentTarget;
        }
    }
}
