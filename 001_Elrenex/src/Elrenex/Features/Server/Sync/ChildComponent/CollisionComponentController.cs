/*
 * Gives a visual a convex mesh collider and its parent a kinematic Rigidbody, then applies the
 * synced on, trigger and gravity flags. SetupCollision stores the parent, mesh and mesh-source
 * flags, and SetupVisual builds the collider. Only after that does SetDefaultData store the flags
 * and apply them. The On...Changed handlers change one setting each and ignore calls before the
 * collider or body exist, and reset applies the stored flags again.
 */
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.Utils;
using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class CollisionComponentController : ChildComponentControllerBase
    {
        private bool _isTrigger;
        private bool _isGravity;
        private MeshCollider _meshColliderVisual;
        private Rigidbody _rigidbodyVisual;
        private Transform _visual;
        private Transform _parent;
        private Mesh _parentMesh;
        private bool _isGrabable;
        private bool _isContainMesh;
        private bool _isContainSkinnedMesh;
        private bool _isContainGOSkinnedMesh;
        private GameObject _goSkinnedMeshRenderer;

        /// <summary>
        /// Being async void, callers cannot await it. The fields must be stored first, because
        /// SetupVisual reads them.
        /// </summary>
        public async void SetupCollision(CollisionComponentSyncData collisionComponentSyncData, Transform parentObject, Mesh mesh, bool isContainMesh, bool isContainSkinnedMesh, bool isContainGOSkinnedMesh, GameObject goSkinnedMeshRenderer, Transform visual)
        {
            _visual = visual;
            _parent = parentObject;
            _parentMesh = mesh;
            _isContainMesh = isContainMesh;
            _isContainSkinnedMesh = isContainSkinnedMesh;
            _isContainGOSkinnedMesh = isContainGOSkinnedMesh;
            _goSkinnedMeshRenderer = goSkinnedMeshRenderer;
            Debug.Log("SetDefaultData isGravity" + collisionComponentSyncData.isGravity);
            Debug.Log("SetDefaultData isTrigger" + collisionComponentSyncData.isTrigger);
            Debug.Log("SetDefaultData isOn" + collisionComponentSyncData.isOn);

            // The collider and body must exist before SetDefaultData, otherwise its null check
            // would skip applying the flags. In the combine branch the mesh is assigned whenever
            // the helper's callback runs.
            await SetupVisual();
            SetDefaultData(collisionComponentSyncData);
        }

        private void SetDefaultData(CollisionComponentSyncData collisionComponentSyncData)
        {
            IsOn = collisionComponentSyncData.isOn;
            _isTrigger = collisionComponentSyncData.isTrigger;
            _isGravity = collisionComponentSyncData.isGravity;

            if (Equals(_rigidbodyVisual, null))
            {
                return;
            }

            UpdateMeshCollider();
        }

        private async Task SetupVisual()
        {
            // DestroyImmediate removes the old colliders at once. Because of that, the
            // TryGetComponent below cannot pick up an old MeshCollider that is about to be
            // removed.
            RemoveOldCollider(_visual);

            // An existing Rigidbody on the parent is reused, or one is added. Kinematic keeps
            // physics from moving it, though useGravity is still set from the sync data.
            _rigidbodyVisual = _parent.gameObject.GetComponent<Rigidbody>() ? _parent.gameObject.GetComponent<Rigidbody>() : _parent.gameObject.AddComponent<Rigidbody>();
            _rigidbodyVisual.isKinematic = true;

            if (!_visual.gameObject.TryGetComponent(out _meshColliderVisual))
            {
                _meshColliderVisual = _visual.gameObject.AddComponent<MeshCollider>();
            }
            
            // Convex is set because Unity allows a mesh collider to be a trigger only when it is
            // convex.
            _meshColliderVisual.convex = true;

            // The collider mesh comes from the passed mesh when the parent has one. Otherwise it
            // comes from skinned renderers under the parent: a single renderer's shared mesh is
            // used directly, and several are combined into one mesh.
            if (_isContainMesh || _isContainSkinnedMesh)
            {
                _meshColliderVisual.sharedMesh = _parentMesh;
            }
            else if (_isContainGOSkinnedMesh)
            {
                SkinnedMeshRenderer[] skinnedMeshRenderers = _parent.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (skinnedMeshRenderers.Length <= 1)
                {
                    _meshColliderVisual.sharedMesh = skinnedMeshRenderers[0].sharedMesh;
                }
                else
                {
                    GlobalHelper.CombineMeshesBySkinnedMeshRenderer(_goSkinnedMeshRenderer, (mesh) =>
                    {
                        _meshColliderVisual.sharedMesh = mesh;
                    });
                }
            }
        }

        private void RemoveOldCollider(Transform visual)
        {
            Collider[] cols = visual.gameObject.GetComponents<Collider>();
            foreach (var col in cols)
            {
                DestroyImmediate(col);
            }
        }

        private void UpdateMeshCollider()
        {
            if (_meshColliderVisual == null)
            {
                return;
            }

            // The collider is switched on or off from IsOn, then gravity is applied. The trigger
            // flag is set only when the collider is convex.
            _meshColliderVisual.enabled = IsOn;

            UpdateGravityStatus();

            if (_meshColliderVisual.convex)
            {
                _meshColliderVisual.isTrigger = _isTrigger;
            }
        }

        private void UpdateGravityStatus()
        {
            if (_rigidbodyVisual == null)
            {
                return;
            }

            _rigidbodyVisual.useGravity = _isGravity;
        }

        /// <summary>
        /// Like the other handlers, this ignores calls made before setup has created the collider.
        /// </summary>
        public void OnIsOnChanged(bool status)
        {
            if (_meshColliderVisual == null)
            {
                return;
            }

            _meshColliderVisual.enabled = status;
        }

        public void OnIsTriggerChanged(bool status)
        {
            if (_meshColliderVisual == null)
            {
                return;
            }

            if (_meshColliderVisual.convex)
            {
                _meshColliderVisual.isTrigger = status;
            }
        }

        public void OnIsGravityChanged(bool status)
        {
            if (_rigidbodyVisual == null)
            {
                return;
            }

            _rigidbodyVisual.useGravity = status;
        }

        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", gameObject);
            
            // Start and stop both apply IsOn as it stands, so the result depends on IsOn when
            // called.
            OnIsOnChanged(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", gameObject);

            OnIsOnChanged(IsOn);
        }

        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", gameObject);
            
            // Reset applies the stored flags to the existing collider and body; it does not
            // rebuild them.
            UpdateMeshCollider();
        }
    }
}
