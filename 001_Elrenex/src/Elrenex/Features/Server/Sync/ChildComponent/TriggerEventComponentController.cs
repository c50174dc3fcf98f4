/*
 * Turns synced trigger settings into a box or sphere trigger collider on this object. It fires the
 * event controller's start and stop callbacks when a matching object enters or leaves that
 * collider. Setup copies the data and calls SetupComponent, which replaces any earlier collider,
 * sizes it through SetCenterPositionCollier and enables it according to IsOn. An object matches
 * when it is on the player head layer or carries one of the configured tags. The later change
 * methods update the stored values, and they resize the collider only when its current shape fits.
 */
using System;
using System.Linq;
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class TriggerEventComponentController : ChildComponentControllerBase
    {

        [SerializeField] private string _typeCollider; //box or sphere
        [SerializeField] private Vector3 _centerPosition;
        [SerializeField] private Vector3 _boxBoundSize;
        [SerializeField] private float _sphereBoundSize;
        /// <summary>
        /// Compared case-sensitively against a sync object's Tags or against the GameObject tag in
        /// IsMeetCondition.
        /// </summary>
        [SerializeField] private string[] _tags;

        private Collider _collider;
        private Rigidbody _rigidbody;
        
        /// <summary>
        /// Read from EventController on each access, so the next trigger uses whatever callback is
        /// registered there at that moment.
        /// </summary>
        private Action _onStartTriggerEvent => EventController.GetTriggerStartCallBack();
        private Action _onStopTriggerEvent => EventController.GetTriggerStopCallBack();
        
        /// <summary>
        /// Overridden with no action; this component raises its callbacks from OnTriggerEnter and
        /// OnTriggerExit instead.
        /// </summary>
        protected override void HandleStartStopEvent()
        {
            //Do nothing
        }

        public void Setup(TriggerEventComponentSyncData triggerEventData)
        {
            IsOn = triggerEventData.isOn;
            _typeCollider = triggerEventData.triggerEventType.ToString();
            _centerPosition = triggerEventData.centerPosition;
            _boxBoundSize = triggerEventData.boxBoundSize;
            _sphereBoundSize = triggerEventData.sphereBoundSize;
            _tags = new string[triggerEventData.tags.Length];
            for (int i = 0; i < _tags.Length; i++)
            {
                _tags[i] = triggerEventData.tags[i].ToString();
            }
            
            SetupComponent();
        }
        
        private void SetupComponent()
        {
            // Unity's Destroy removes the old collider at the end of the frame, so rebuilding does
            // not leave two colliders from this component.
            if (_collider != null)
            {
                Destroy(_collider);
            }
            // The type string is upper-cased, so "box" and "BOX" both match; Enum.Parse throws for
            // any other name.
            var typeCollider = Enum.Parse<TriggerEventType>(_typeCollider.ToUpper());
            switch (typeCollider)
            {
                case TriggerEventType.BOX:
                    _collider = gameObject.AddComponent<BoxCollider>();
                    break;
                case TriggerEventType.SPHERE:
                    _collider = gameObject.AddComponent<SphereCollider>();
                    break;

                default:
                    break;
            }
            SetCenterPositionCollier(_centerPosition);
            // An existing Rigidbody is reused, so calling setup again does not add a second one
            // to the same object. Kinematic is off and gravity is off.
            if (!gameObject.TryGetComponent(out _rigidbody))
            {
                // Unity sends trigger messages only when one of the two objects involved has a
                // Rigidbody.
                _rigidbody = gameObject.AddComponent<Rigidbody>();
            }
            _rigidbody.isKinematic = false;
            _rigidbody.useGravity = false;
            _collider.isTrigger = true;
            _collider.enabled = IsOn;
        }

        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", this.gameObject);
            OnIsOnChanged(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", this.gameObject);
            OnIsOnChanged(IsOn);
        }

        public void OnIsOnChanged(bool isOn)
        {
            IsOn = isOn;
            // Needs a collider that Setup has already built.
            _collider.enabled = isOn;
        }
        
        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", this.gameObject);
        }

        /// <summary>
        /// A box gets its size and a sphere gets its radius here.
        /// </summary>
        public void SetCenterPositionCollier(Vector3 centerPosition)
        {
            // Parses the stored type again. If OnChangeTypeCollider changed it without a rebuild,
            // the shape check below fails and no size is applied.
            var typeCollider = Enum.Parse<TriggerEventType>(_typeCollider.ToUpper());
            switch (typeCollider)
            {
                case TriggerEventType.BOX:
                    if (_collider is BoxCollider box)
                    {
                        box.center = centerPosition;
                        box.size = _boxBoundSize;
                    }
                    break;
                case TriggerEventType.SPHERE:
                    if (_collider is SphereCollider sphere)
                    {
                        sphere.center = centerPosition;
                        sphere.radius = _sphereBoundSize;
                    }
                    break;

                default:
                    break;
            }
            _collider.isTrigger = true;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (IsMeetCondition(other))
            {
                LogHelper.LogWarning($"[TriggerEventComponent] OnTriggerEnter {other.gameObject.tag}", this.gameObject);
                _onStartTriggerEvent?.Invoke();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (IsMeetCondition(other))
            {
                LogHelper.LogWarning($"[TriggerEventComponent] OnTriggerExit {other.gameObject.tag}", this.gameObject);
                _onStopTriggerEvent?.Invoke();
            }
        }
        
        private bool IsMeetCondition(Collider other)
        {
            // A player-layer hit is enough on its own; tags can only add a match.
            bool hitCollider = IsHitPlayer(other);
            var haveSycComponent = other.gameObject.GetComponentInParent<ParentSyncObjectController>();
            // Inside a sync object, that object's Tags are compared and the GameObject tag is not
            // checked. Example: _tags [Door] and sync Tags [Key, Door] match on Door.
            if (haveSycComponent != null)
            {
                foreach (var t in haveSycComponent.Tags)
                {
                    if (_tags.Contains(t))
                    {
                        hitCollider = true;
                        break;
                    }
                }
            }
            else if (_tags.Contains(other.gameObject.tag))
            {
                hitCollider = true;
            }
            return hitCollider;
        }

        private bool IsHitPlayer(Collider other)
        {
            // NameToLayer gives -1 when no layer has that name, and in that case only tags can
            // match.
            int playerLayerIndex = LayerMask.NameToLayer("PlayerHeadCollision"); 
            var hitPlayer = other.gameObject.layer == playerLayerIndex;
            if (hitPlayer)
            {
                LogHelper.LogWarning($"[TriggerEventComponent] Hit to player ", this.gameObject);
            }
            return hitPlayer;
        }

        public void OnChangeTypeCollider(NetworkString<_32> typeCollider)
        {
            // Stores the type only; the collider keeps its shape until SetupComponent runs again.
            _typeCollider = typeCollider.ToString();
        }

        public void OnChangeBoxBoundSize(Vector3 boxBoundSize)
        {
            // Kept even when the current collider is a sphere, so a later rebuild uses it.
            _boxBoundSize = boxBoundSize;
            if (_collider is BoxCollider box)
            {
                box.size = _boxBoundSize;
            }
        }
        
        public void OnChangeSphereBoundSize(float sphereBoundSize)
        {
            _sphereBoundSize = sphereBoundSize;
            if (_collider is SphereCollider sphere)
            {
                sphere.radius = _sphereBoundSize;
            }
        }
    }
}
