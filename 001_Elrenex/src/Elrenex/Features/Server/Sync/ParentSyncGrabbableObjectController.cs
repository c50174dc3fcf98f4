/*
 * Sets up a grabbable networked object's visual, colliders and scale, and holds its physics body
 * still until component setup finishes. Awake makes the visual rigidbody kinematic and subscribes
 * to the static OnAllComponentSetupDone event, which turns physics back on; OnDestroy
 * unsubscribes. SetupVisual parents the loaded visual under the visual parent, keeping its local
 * transform, and destroys the visual's colliders. It gives one mesh to both the collision collider
 * and the hotspot collider. On the state-authority peer, the root's scale is moved into
 * _localScale and the root reset to one; ConfigSizeGrabbable then applies _localScale to the
 * visual parent and both colliders.
 */
using Fusion;
using Fusion.Addons.Physics;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Elrenex._App.Shared.InteractionSystem;

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.IN_GAME)]
    public partial class ParentSyncGrabbableObjectController : ParentSyncObjectController
    {
        [Header("Grabbable properties")]
        [SerializeField] private NetworkRigidbody3D _networkRigidbody3D;
        [SerializeField] private Rigidbody _rigidbodyVisual;
        [SerializeField] private MeshCollider _meshCollisonCollider;
        [SerializeField] private MeshCollider _meshCollisonHostpot;
        [SerializeField] private HighlightActivate _highlightActivate;
        [SerializeField] private Material _outLineMat;
        [SerializeField] private MeshFilter _highLightMeshFilter;
        [SerializeField] private MeshRenderer _meshRendererHighLight;
        [SerializeField] private Transform _visualParent;

        protected override void Awake()
        {
            base.Awake();

            _rigidbodyVisual.isKinematic = true;
            // The event is static, so without the removal in OnDestroy it would keep calling the
            // handler of a destroyed object.
            ProcessingManagerForComponent.OnAllComponentSetupDone += OnAllComponentSetupDone;
        }

        private void OnDestroy()
        {
            ProcessingManagerForComponent.OnAllComponentSetupDone -= OnAllComponentSetupDone;
        }

        private void OnAllComponentSetupDone()
        {
            _rigidbodyVisual.isKinematic = false;
        }


        protected override async void SetupVisual(GameObject visualAsset)
        {
            base.SetupVisual(visualAsset);
            // Passing false keeps the visual's local position, rotation and scale relative to the
            // new parent instead of preserving its world placement.
            visualAsset.transform.SetParent(_visualParent, false);
            visualAsset.transform.SetAsFirstSibling();

            MeshFilter meshFilter = visualAsset.GetComponent<MeshFilter>();
            DestroyVisualCollider(visualAsset);


            _networkRigidbody3D.UseRenderSleepThresholds = false;

            _meshCollisonCollider.name = visualAsset.name + "(Collision)";
            if (IsContainMesh)
            {
                _meshCollisonCollider.sharedMesh = Mesh;
            }
            else if (IsContainGOSkinnedMesh)
            {
                _meshCollisonCollider.sharedMesh = GOSkinnedMeshRenderer.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            }

            // The hotspot always gets the collision collider's mesh; if neither mesh case matched,
            // that is whatever mesh the collider held before.
            _meshCollisonHostpot.sharedMesh = _meshCollisonCollider.sharedMesh;

            // On other peers _localScale is not set here, so ConfigSizeGrabbable applies whatever
            // value it already holds. Example on authority: root scale (2,2,2) becomes (1,1,1),
            // and the visual parent and both colliders get (2,2,2), so the object keeps its size
            // while the root is unscaled.
            if (HasStateAuthority)
            {
                _localScale = transform.localScale;
                transform.localScale = Vector3.one;
            }

            ConfigSizeGrabbable();
        }

        private void ConfigSizeGrabbable()
        {
            _visualParent.transform.localScale   = _localScale;
            _meshCollisonHostpot.gameObject.transform.localScale = _localScale;
            _meshCollisonCollider.gameObject.transform.localScale  = _localScale;
        }

        private void DestroyVisualCollider(GameObject visualAsset)
        {
            var colliders = visualAsset.GetComponentsInChildren<Collider>(true);
            for (var i = 0; i < colliders.Length; i++)
            {
                Destroy(colliders[i]);
            }
        }

        public void ActivateHighLightRenderer(bool isEnable)
        {
        }

        public void ActiveHighLightGameObject(bool isActivate)
        {
        }
    }
}
