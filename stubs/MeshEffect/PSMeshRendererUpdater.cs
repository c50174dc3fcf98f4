// Stand-in for the mesh-effect asset's PSMeshRendererUpdater: the effect's colour, scale and target mesh, applied when asked.
using UnityEngine;

public class PSMeshRendererUpdater : MonoBehaviour
{
    public GameObject MeshObject;
    public Color Color = Color.white;
    public Vector2 Scale = Vector2.one;
    public float StartScaleMultiplier = 1f;
    public bool IsActive = true;

    /// <summary>Re-applies the effect to MeshObject; the stand-in draws nothing.</summary>
    public void UpdateMeshEffect()
    {
    }
}
