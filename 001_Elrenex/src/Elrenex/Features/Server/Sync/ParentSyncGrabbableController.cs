/*
 * Places a loaded visual under a dedicated parent as its first child, destroys every collider on
 * it, and gives its mesh to this controller's MeshCollider, so collisions come from that one
 * collider. The mesh is the base class's Mesh when IsContainMesh is set, otherwise the skinned
 * mesh renderer's shared mesh when IsContainGOSkinnedMesh is set; with neither, the collider's
 * mesh is left unchanged.
 */
using Fusion;
using Fusion.Addons.Physics;
using UnityEngine;

namespace Elrenex.Features.Server.Sync
{
    public class ParentSyncGrabbableController : ParentSyncObjectController
    {
        [Header("Grabbable properties")]
        [SerializeField] private NetworkRigidbody3D _networkRigidbody3D;
        [SerializeField] private MeshCollider _meshCollisonCollider;
        [SerializeField] private Transform _visualParent;

        protected override async void SetupVisual(GameObject visualAsset)
        {
            base.SetupVisual(visualAsset);

            visualAsset.transform.SetParent(_visualParent);
            visualAsset.transform.SetAsFirstSibling();

            DestroyVisualCollider(visualAsset);

            _networkRigidbody3D.UseRenderSleepThresholds = false;

            _meshCollisonCollider.name = visualAsset.name + "(Collision Hotspot)";
            if (IsContainMesh)
            {
                _meshCollisonCollider.sharedMesh = Mesh;
            }
            else if (IsContainGOSkinnedMesh)
            {
                _meshCollisonCollider.sharedMesh = GOSkinnedMeshRenderer.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            }
        }

        private void DestroyVisualCollider(GameObject visualAsset)
        {
            // Passing true also collects colliders on inactive children, so none of the visual's
            // own colliders remain after the loop.
            var colliders = visualAsset.GetComponentsInChildren<Collider>(true);
            for (var i = 0; i < colliders.Length; i++)
            {
                Destroy(colliders[i]);
            }
        }
    }
}
