// Stand-in for UnityEngine.TerrainCollider: a collider over a TerrainData's box.
namespace UnityEngine
{
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }
        internal override Bounds LocalBounds => terrainData != null ? new Bounds(terrainData.size * 0.5f, terrainData.size) : base.LocalBounds;
    }
}
