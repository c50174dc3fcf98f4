/*
 * Networked trigger volume for a portal. On the state authority, OnComponentsLoaded deserializes
 * the component JSON into PortalComponentSyncData and writes the shape, center, size, on/off flag
 * and a default tag into networked properties. Once the visual is available, each peer adds a
 * trigger collider of the parsed shape, ensures a Rigidbody on the visual's parent, and creates a
 * floating TextMeshPro label showing the portal name. Peers without state authority also register
 * this object with InGameDataManager by Id while it is spawned. Change callbacks on IsOn and the
 * networked shape values update the existing collider.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Newtonsoft.Json;
using Elrenex.Api.User.Types;
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.Manager;
using Elrenex.Shared.VContainer;
using TMPro;
using UnityEngine;
using WorldTemplate = TORREBEX.UI.Features.DataFake.TypesFake.WorldTemplate;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Injectable(Scope.IN_GAME)]
    public class PortalSyncObjectNetwork : ChildComponentNetworkBase
    {
        [Networked] private NetworkString<_32>                PortalName { get; set; } = "PortalName";
        /// <summary>
        /// Up to 30 tag strings; only slot 0 is filled, with "Player", and only by the state
        /// authority.
        /// </summary>
        [Networked, Capacity(30)] private NetworkArray<NetworkString<_32>> Tags { get; }
        /// <summary>
        /// Holds a PortalType name as text; SetupComponent parses it to choose the collider shape.
        /// </summary>
        [Networked, OnChangedRender(nameof(SetChangeTypeCollider))] private NetworkString<_32>                TypeCollider { get; set; } = new(PortalType.Box.ToString());
        [Networked, OnChangedRender(nameof(SetChangeCenterPositionCollier))] private Vector3 CenterPosition { get; set; } = Vector3.zero;

        [Networked, OnChangedRender(nameof(SetChangeBoxBoundSize))] 
        private Vector3 BoxBoundSize { get; set; } = Vector3.one;

        [Networked, OnChangedRender(nameof(SetChangeSphereBoundSize))] private float SphereBoundSize { get; set; } = 1;

        private PortalComponentSyncData _syncData;

        private Action _onStartTriggerEvent;
        private Action _onStopTriggerEvent;
        private Collider           _collider;
        private Rigidbody          _rigidbody;
        private GameObject         _namePortal;

        public WorldTemplate WorldData;

        /// <summary>
        /// Resolved from the in-game scope singleton on every access.
        /// </summary>
        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;

        protected override void SpawnedOverride()
        {
            // Only peers without state authority register, under the Id string.
            if (!HasStateAuthority)
            {
                _inGamePresenter.GetManager<InGameDataManager>().AddPortalNetObject(Id.ToString(), this);
            }
        }
        /// <summary>
        /// Non-authority peers remove the entry added in SpawnedOverride, using the same Id key.
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (!HasStateAuthority)
            {
                _inGamePresenter.GetManager<InGameDataManager>().RemovePortalNetObject(Id.ToString());
            }
        }

        public override void OnComponentsLoaded()
        {
            // Only the state authority reads the JSON; other peers receive the values through the
            // networked properties.
            if (HasStateAuthority && ComponentRawData != null)
            {
                _syncData = JsonConvert.DeserializeObject<PortalComponentSyncData>(ComponentRawData.ToString());
                SetSyncDataDefault(_syncData);
            }

            // Runs on every peer, either now or after the visual loads, because each peer builds
            // its own collider and label.
            WithVisual(_ => SetupComponent());
        }

        private void SetSyncDataDefault(PortalComponentSyncData syncData)
        {
            // Reads the field, which holds the same object passed in as syncData.
            IsOn =  _syncData.isOn;
            TypeCollider = syncData.portalType;
            CenterPosition = syncData.centerPosition;
            BoxBoundSize = syncData.boxBoundSize;
            SphereBoundSize = syncData.sphereBoundSize;
            // Data mặc định
            Tags.Set(0, "Player");
        }

        private void SetupComponent()
        {
            // The collider is built only once; later calls reuse it and only reapply its trigger
            // and enabled state.
            if (_collider == null)
            {
                // The networked TypeCollider value chooses the shape; an unknown value falls back
                // to Box.
                var portalType = Enum.TryParse(TypeCollider.ToString(), out PortalType parsedType) ? parsedType : PortalType.Box;
                // Example: TypeCollider "Sphere" adds a SphereCollider with radius
                // SphereBoundSize, while an unparsable string such as "Cone" yields a box centered
                // on CenterPosition and sized by BoxBoundSize.
                switch (portalType)
                {
                    case PortalType.Box:
                        var boxCollider = gameObject.AddComponent<BoxCollider>();
                        boxCollider.center = CenterPosition;
                        boxCollider.size = BoxBoundSize;
                        _collider = boxCollider;
                        break;
                    
                    case PortalType.Sphere:
                        var sphereCollider = gameObject.AddComponent<SphereCollider>();
                        sphereCollider.center = CenterPosition;
                        sphereCollider.radius = SphereBoundSize;
                        _collider = sphereCollider;
                        break;

                    default:
                        _collider = gameObject.AddComponent<BoxCollider>();
                        break;
                }
            }
            // Unity sends trigger messages only when a Rigidbody is involved. One is therefore
            // added to the visual's parent unless the parent or any of its children already has
            // one, with gravity off so it does not fall.
            var parent = ParentSyncObjectController.GetVisualComponent().parent;
            if (parent.gameObject.GetComponentInChildren<Rigidbody>() == null)
            {
                
                _rigidbody = parent.gameObject.AddComponent<Rigidbody>();
                _rigidbody.isKinematic = false;
                _rigidbody.useGravity = false;
            }
           
            _collider.isTrigger = true;
            // A disabled collider raises no trigger events, so the portal reacts only while IsOn
            // is true.
            _collider.enabled = IsOn;
            
            
            // The label is parented to the ParentSyncObjectController object, one unit above its
            // origin, and shows the replicated PortalName.
            _namePortal = new GameObject("NamePortal");
            _namePortal.transform.SetParent(gameObject.GetComponentInParent<ParentSyncObjectController>().gameObject.transform);
            _namePortal.transform.localPosition = new Vector3(0, 1, 0);
            var textName = _namePortal.AddComponent<TextMeshPro>();
            _namePortal.GetComponent<RectTransform>().sizeDelta = new Vector2(5, 1);
            textName.fontSize = 4;
            textName.text = PortalName.ToString();
            textName.alignment = TextAlignmentOptions.Center;
            textName.alignment = TextAlignmentOptions.Midline;
            _namePortal.AddComponent<LookAtTarget>();
        }

        public override ChildComponentControllerBase ChildComponentController { get; set; }

        public List<String> strings = new List<string>();

        protected override void OnIsOnChanged()
        {
            // Keeps the trigger's enabled state in step with the replicated flag on each peer.
            _collider.enabled = IsOn;
        }

        private void SetChangeTypeCollider()
        {
            if (_collider != null) Destroy(_collider);
            var portalType = PortalType.Box;
            switch (portalType)
            {
                case PortalType.Box:
                    _collider = gameObject.AddComponent<BoxCollider>();
                    break;
                case PortalType.Sphere: 
                    _collider = gameObject.AddComponent<SphereCollider>();
                    break;
            }
            _collider.isTrigger = true;
        }

        private void SetChangeCenterPositionCollier()
        {
            var portalType = PortalType.Box;
            var centerPosition = CenterPosition;
            switch (portalType)
            {
                case PortalType.Box:
                    (_collider as BoxCollider).center = centerPosition;
                    break;
                case PortalType.Sphere: 
                    (_collider as SphereCollider).center = centerPosition;
                    break;
            }
        }

        private void SetChangeBoxBoundSize()
        {
            // Applies the new size directly to the current collider, treated as a BoxCollider.
            var boxBoundSize = BoxBoundSize;
            (_collider as BoxCollider).size = boxBoundSize;
        }

        /// <summary>
        /// Applies the new radius directly to the current collider, treated as a SphereCollider.
        /// </summary>
        private void SetChangeSphereBoundSize()
        {
            (_collider as SphereCollider).radius = SphereBoundSize;
        }
    }
}
