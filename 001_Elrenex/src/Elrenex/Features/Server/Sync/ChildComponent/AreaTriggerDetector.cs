/*
 * Turns its GameObject into a trigger volume and keeps a list of the ParentObjectEventController
 * objects currently inside it. When the parent ChildComponentEventControllerBase signals start or
 * stop, it hands a snapshot of that list and the stored Target to the OnTriggerAreaEnter or
 * OnTriggerAreaExit subscribers. Awake wires those signals and makes sure a Rigidbody exists so
 * Unity reports trigger overlaps. SetupTrigger adds the actual collider, so until it is called no
 * objects are ever collected.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Server.Sync.Data;
using Unity.Mathematics;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class AreaTriggerData
    {
        public AreaTriggerType Type;
        public Mesh CustomMesh;
        public float ShapeScale = 1;
    }

    [Injectable(Scope.ROOT)]
    public class AreaTriggerDetector : MonoBehaviour
    {
        private Collider _collider;
        /// <summary>
        /// Holds each overlapping controller at most once. It is serialized, so the current
        /// contents can be seen in the inspector.
        /// </summary>
        [SerializeField] private List<ParentObjectEventController> _currentTargetObjects = new();

        public Action<ParentObjectEventController[], Target> OnTriggerAreaEnter;
        public Action<ParentObjectEventController[], Target> OnTriggerAreaExit;

        [SerializeField] private Target _message;

        private void Awake()
        {
            // RegisterEvent expects a ChildComponentEventControllerBase on this object or an
            // ancestor.
            RegisterEvent();
            // A Rigidbody on this object or any ancestor is enough. Otherwise one is added with
            // gravity off so the trigger volume does not fall.
            if (gameObject.GetComponentInParent<Rigidbody>() != null)
                return;
            Rigidbody rig = gameObject.AddComponent<Rigidbody>();
            rig.useGravity = false;
        }

        private void RegisterEvent()
        {
            var controller = GetComponentInParent<ChildComponentEventControllerBase>();
            controller.RegisterAreaTriggerStart(OnStart);
            controller.RegisterOnAreaTriggerStop(OnStop);
        }

        private void OnStart()
        {
            LogHelper.LogWarning(
                $"OnTriggerAreaStart OnStartTriggerEvent  [ Apply for : {_currentTargetObjects.Count}] Objects \n {_message.message}",
                gameObject);

            // ToArray passes a copy, so later enters and exits do not change the array that
            // subscribers received.
            OnTriggerAreaEnter?.Invoke(_currentTargetObjects.ToArray(), _message);
        }

        private void OnStop()
        {
            OnTriggerAreaExit?.Invoke(_currentTargetObjects.ToArray(), _message);
        }

        public void SetupTrigger(AreaTriggerData areaTriggerData, Target message)
        {
            // Each call adds a new collider component. Calling it twice leaves both colliders on
            // the object, with _collider pointing at the newest.
            switch (areaTriggerData.Type)
            {
                case AreaTriggerType.SPHERE:
                    ApplyForSphereCollider(areaTriggerData);

                    break;
                case AreaTriggerType.BOX:
                    ApplyForBoxCollider(areaTriggerData);

                    break;
                case AreaTriggerType.CUSTOM_SHAPE:
                    ApplyForMeshCollider(areaTriggerData);
                    break;
                default:
                    LogHelper.LogError($"Not found AreaTriggerType [{areaTriggerData.Type}]");
                    break;
            }

            _message = message;
            // Runs after the switch so that whichever collider was just added reports overlaps
            // instead of physically blocking.
            _collider.isTrigger = true;
        }

        private void ApplyForSphereCollider(AreaTriggerData areaTriggerData)
        {
            _collider = gameObject.AddComponent<SphereCollider>();
            ((SphereCollider)_collider).radius = areaTriggerData.ShapeScale;
        }

        private void ApplyForMeshCollider(AreaTriggerData areaTriggerData)
        {
            _collider = gameObject.AddComponent<MeshCollider>();
            ((MeshCollider)_collider).sharedMesh = areaTriggerData.CustomMesh;
        }

        private void ApplyForBoxCollider(AreaTriggerData areaTriggerData)
        {
            _collider = gameObject.AddComponent<BoxCollider>();
            ((BoxCollider)_collider).size = Vector3.one * areaTriggerData.ShapeScale;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only the entering collider's own GameObject is checked, not its parents. The
            // Contains check stops an object with several colliders from being listed twice.
            if (other.gameObject.TryGetComponent(out ParentObjectEventController parentObjectEventController) &&
                !_currentTargetObjects.Contains(parentObjectEventController))
            {
                _currentTargetObjects.Add(parentObjectEventController);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.TryGetComponent(out ParentObjectEventController parentObjectEventController))
            {
                // Removes the controller as soon as any one of its colliders leaves. Remove does
                // nothing if the controller was never listed.
                _currentTargetObjects.Remove(parentObjectEventController);
            }
        }
    }
}
