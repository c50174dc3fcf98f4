/*
 * Turns a synced child object into something a player can pick up. SetupGrabbable must run first.
 * It stores the sync data, takes the given collider transform and its visual, and puts this
 * object, the collider and the visual on the "Grabble" layer. It then adds or reuses a convex mesh
 * collider, a rigidbody, an outline, and either VR or desktop grab components. The lifecycle
 * overrides afterwards only switch those grab components on or off. A reset also returns the
 * rigidbody to a kinematic state. The outline instance is handed to the grab component through
 * reflection.
 */
using System.Collections;
using System.Reflection;
using Elrenex.QuickOutline.Scripts;
using Elrenex.Shared.Network.Player;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine.XR.Interaction.Toolkit;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    using UnityEngine;

    public class GrabbableComponentController : ChildComponentControllerBase
    {
        //layer
        private const string GRABBLE_LAYER = "Grabble";
        private const string DEFAULT_LAYER = "Default";

        //mesh
        private GrabbableComponentSyncData _componentData;
        /// <summary>
        /// _colliderObject is the transform passed to SetupGrabbable. _visualObject is that
        /// transform's first child when it has children, otherwise the same object.
        /// </summary>
        private GameObject                 _colliderObject;
        private GameObject                 _visualObject;
        private Rigidbody                  _rigidbody;
        private MeshCollider               _meshCollider;

        //outline
        private OutlineCustom _outlineCustom;

        //interaction component
        private XRGrabInteractable _xrGrabInteractable;
        /// <summary>
        /// Only one side gets filled, chosen by PlayerPlatformDetector.IsVR at setup time: the two
        /// XR fields on VR, the desktop field otherwise. The unused fields stay null, and
        /// SetGrabbableActive skips them.
        /// </summary>
        private XRGrabAttach       _xrGrabAttach;
        private DesktopGrabAttach  _desktopGrabAttach;


        protected override void OnStartComponent()
        {
            SetGrabbableActive(true);
        }

        protected override void OnStopComponent()
        {
            SetGrabbableActive(false);
        }

        /// <summary>
        /// Reset makes the body kinematic with gravity off, which differs from setup, where gravity
        /// is on. Mass falls back to 0.05 when weight is zero or negative, so weight 0 gives 0.05
        /// and weight 2 gives 2. Interaction is then enabled or disabled from the synced isOn flag.
        /// </summary>
        protected override void OnResetComponentToDefault()
        {
            if (_rigidbody != null)
            {
                _rigidbody.isKinematic = true;
                _rigidbody.useGravity  = false;
                _rigidbody.mass        = _componentData.weight > 0 ? _componentData.weight : 0.05f;
            }

            SetGrabbableActive(_componentData.isOn);
        }

        /// <summary>
        /// Order matters. The collider step reads _visualObject to find a mesh, and the interaction
        /// step injects _outlineCustom. So the objects are resolved first and the outline exists
        /// before interaction is set up.
        /// </summary>
        public void SetupGrabbable(GrabbableComponentSyncData grabbableSyncData, Transform collider)
        {
            _componentData  = grabbableSyncData;
            _colliderObject = collider.gameObject;
            _visualObject   = collider.childCount > 0 ? collider.GetChild(0).gameObject : collider.gameObject;

            SetupLayers();
            SetupMeshCollider();
            SetupRigidbody();
            SetupOutline();
            SetupInteraction();
        }

        #region Setup

        private void SetupLayers()
        {
            gameObject.layer         = LayerMask.NameToLayer(GRABBLE_LAYER);
            _colliderObject.layer    = LayerMask.NameToLayer(GRABBLE_LAYER);
            _visualObject.layer      = LayerMask.NameToLayer(GRABBLE_LAYER);
        }

        private void SetupMeshCollider()
        {
            // An existing MeshCollider on the collider object is reused. When there is none, a new
            // one is added to this component's own object.
            if (!_colliderObject.TryGetComponent(out _meshCollider))
            {
                _meshCollider = gameObject.AddComponent<MeshCollider>();
            }

            // Unity requires mesh colliders to be convex when they share an object with a
            // non-kinematic Rigidbody, and DelayApllyPhysic later makes the body non-kinematic.
            _meshCollider.convex = true;

            // The collider is filled only when it has no mesh, so a mesh that is already assigned
            // is kept.
            if (_meshCollider.sharedMesh == null)
            {
                AssignMeshToCollider();
            }
        }

        private void SetupRigidbody()
        {
            if (!gameObject.TryGetComponent(out _rigidbody))
            {
                _rigidbody = gameObject.AddComponent<Rigidbody>();
            }

            // The body starts kinematic, so it ignores gravity and forces until DelayApllyPhysic
            // clears the flag three seconds later.
            _rigidbody.isKinematic               = true;
            _rigidbody.collisionDetectionMode    = CollisionDetectionMode.ContinuousDynamic;
            _rigidbody.useGravity                = true;
            _rigidbody.mass                      = _componentData.weight > 0 ? _componentData.weight : 0.05f;

            StartCoroutine(DelayApllyPhysic());
        }

        /// <summary>
        /// The coroutine runs on this component. If its GameObject is deactivated or destroyed
        /// within the three seconds, the coroutine stops and the body stays kinematic.
        /// </summary>
        private IEnumerator DelayApllyPhysic()
        {
            yield return new WaitForSeconds(3f);
            _rigidbody.isKinematic = false;
        }

        private void SetupOutline()
        {
            if (!gameObject.TryGetComponent(out _outlineCustom))
            {
                _outlineCustom = gameObject.AddComponent<OutlineCustom>();
            }

            // Width 0 keeps the outline invisible at rest. SetGrabbableActive(false) sets the
            // width back to 0 as well.
            _outlineCustom.OutlineMode  = OutlineCustom.Mode.OutlineVisible;
            _outlineCustom.OutlineColor = Color.cyan;
            _outlineCustom.OutlineWidth = 0f;
        }

        private void SetupInteraction()
        {
            if (PlayerPlatformDetector.IsVR())
            {
                SetupVRInteraction();
            }
            else
            {
                SetupDesktopInteraction();
            }
        }

        private void SetupVRInteraction()
        {
            if (!gameObject.TryGetComponent(out _xrGrabInteractable))
            {
                _xrGrabInteractable = gameObject.AddComponent<XRGrabInteractable>();
            }

            // Kinematic movement drives the held object through its Rigidbody. throwOnDetach
            // carries the release velocity over, dynamic attach keeps the point where the object
            // was grabbed, and distance is measured against the collider volumes.
            _xrGrabInteractable.movementType                 = XRBaseInteractable.MovementType.Kinematic;
            _xrGrabInteractable.throwOnDetach                = true;
            _xrGrabInteractable.useDynamicAttach             = true;
            _xrGrabInteractable.distanceCalculationMode      = XRBaseInteractable.DistanceCalculationMode.InteractableCollidersVolume;

            if (!gameObject.TryGetComponent(out _xrGrabAttach))
            {
                _xrGrabAttach = gameObject.AddComponent<XRGrabAttach>();
            }

            InjectOutlineToXRGrabAttach();
        }

        private void SetupDesktopInteraction()
        {
            if (!gameObject.TryGetComponent(out _desktopGrabAttach))
            {
                _desktopGrabAttach = gameObject.AddComponent<DesktopGrabAttach>();
            }

            InjectOutlineToDesktopGrabAttach();
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Only components that exist are toggled, so this works before setup and on either
        /// platform. Deactivating also resets the outline width to 0, while activating leaves the
        /// width unchanged.
        /// </summary>
        private void SetGrabbableActive(bool active)
        {
            if (_xrGrabInteractable != null)
            {
                _xrGrabInteractable.enabled = active;
            }

            if (_xrGrabAttach != null)
            {
                _xrGrabAttach.enabled = active;
            }

            if (_desktopGrabAttach != null)
            {
                _desktopGrabAttach.enabled = active;
            }

            if (!active && _outlineCustom != null)
            {
                _outlineCustom.OutlineWidth = 0f;
            }
        }

        #endregion

        #region Helpers

        private void AssignMeshToCollider()
        {
            // A MeshFilter is tried first, including inactive children, and a
            // SkinnedMeshRenderer's shared mesh is the fallback. If neither has a mesh, the
            // collider stays empty.
            var meshFilter = _visualObject.GetComponentInChildren<MeshFilter>(true);
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                _meshCollider.sharedMesh = meshFilter.sharedMesh;
                return;
            }

            var skinnedMeshRenderer = _visualObject.GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (skinnedMeshRenderer != null && skinnedMeshRenderer.sharedMesh != null)
            {
                _meshCollider.sharedMesh = skinnedMeshRenderer.sharedMesh;
            }
        }

        private void InjectOutlineToXRGrabAttach()
        {
            if (_xrGrabAttach == null || _outlineCustom == null) return;

            // The private instance field named "outline" is looked up by reflection. If no such
            // field exists, GetField returns null and the ?. operator skips the assignment.
            var outlineField = typeof(XRGrabAttach).GetField("outline",
                BindingFlags.NonPublic | BindingFlags.Instance);
            outlineField?.SetValue(_xrGrabAttach, _outlineCustom);
        }

        private void InjectOutlineToDesktopGrabAttach()
        {
            if (_desktopGrabAttach == null || _outlineCustom == null) return;

            var outlineField = typeof(DesktopGrabAttach).GetField("outline",
                BindingFlags.NonPublic | BindingFlags.Instance);
            outlineField?.SetValue(_desktopGrabAttach, _outlineCustom);
        }

        #endregion
    }
}
