using UnityEngine;

/// <summary>
/// GrabbableComponent uses all four references at spawn without null checks, so each must be
/// assigned in the prefab.
/// </summary>
public class GrabbableTemp : MonoBehaviour
{
    // General
    [SerializeField] private MeshCollider hotspotCollider;
    [SerializeField] private MeshCollider collisionCollider;  // MeshCollider for the grabbable object
    [SerializeField] private GameObject visual;  // Parent used to reparent visual elements

    [SerializeField] private MeshFilter highlightMeshFilter;
    public GameObject Visual => visual;
    
    public MeshCollider HotspotCollider => hotspotCollider;
    
    public MeshCollider CollisionCollider => collisionCollider;

    public MeshFilter HighlightMeshFilter => highlightMeshFilter;
}
