// Stand-in for UnityEngine.TerrainCollider: a collider over a TerrainData's box.
namespace UnityEngine
{
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
        public override Bounds bounds => terrainData != null ? WorldBounds(new Bounds(terrainData.size * 0.5f, terrainData.size)) : base.bounds;
    }
}
