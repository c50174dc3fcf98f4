using Fusion;
using UnityEngine;

public class GrabbableComponent : NetworkBehaviour
{
    private const string PREFAB_PATH = "GrabbableTemp";
    [Networked] private NetworkObject _grabbableInstance { get; set; }
    private ChangeDetector _changeDetector;

    private MeshFilter _meshFilter;  // Reference to the mesh
    private MeshRenderer _meshRenderer;  // Reference to the visual part
    private NetworkObject _netObject;  // Reference to this object (the prefab)
    
    public void Awake()
    {
        _meshFilter = GetComponent<MeshFilter>();  // Get the MeshFilter component
        _meshRenderer = GetComponent<MeshRenderer>();  // Get the MeshRenderer component
        _netObject = GetComponent<NetworkObject>();  // Get the NetworkObject component
    }

    public override void Spawned()
    {
        // Only the state-authority peer spawns the wrapper, so other peers do not create
        // duplicates. Authority and the runner are known only once the object is spawned.
        if (_netObject && _netObject.HasStateAuthority)
        {
            SpawnGrabbablePrefab(_netObject);  // Spawn the new grabbable temp when this object is spawned
        }
    }

    private void SpawnGrabbablePrefab(NetworkObject networkObject)
    {
        // Looked up by name in a Resources folder; if it is missing, nothing spawns and this
        // object keeps its parent.
        GameObject prefabToSpawn = Resources.Load<GameObject>(PREFAB_PATH);
        
        if (prefabToSpawn != null)
        {
            // Instantiate the new grabbable temp
            _grabbableInstance = networkObject.Runner.Spawn(prefabToSpawn, transform.position, transform.rotation);
            
            // With worldPositionStays false, this object's local pose is kept and becomes its
            // offset under Visual.
            GrabbableTemp grabbable = _grabbableInstance.GetComponent<GrabbableTemp>();
            // Reparent the mesh and material, while keeping the visual offset
            transform.SetParent(grabbable.Visual.transform, false);

            // Now the mesh is in local space, keeping the desired position and orientation
            grabbable.CollisionCollider.sharedMesh = _meshFilter.sharedMesh;
            // All three shapes use this object's mesh, so collision, hotspot and highlight match
            // the visual.
            grabbable.HotspotCollider.sharedMesh = _meshFilter.sharedMesh;
            grabbable.HighlightMeshFilter.sharedMesh = _meshFilter.sharedMesh;
        }
    }
}
