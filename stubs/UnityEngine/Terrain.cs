// Stand-in for UnityEngine.Terrain: draws a TerrainData (drawing itself left out); heights can be sampled.
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public bool drawHeightmap { get; set; } = true;
        public bool drawTreesAndFoliage { get; set; } = true;
        public Material materialTemplate { get; set; }

        public static Terrain activeTerrain => FindObjectOfType<Terrain>();

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
            return go;
        }

        /// <summary>World height of the terrain under a world position (nearest heightmap sample).</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            var local = worldPosition - transform.position;
            var scale = terrainData.heightmapScale;
            int last = terrainData.heightmapResolution - 1;
            int x = Mathf.Clamp(Mathf.RoundToInt(local.x / scale.x), 0, last);
            int y = Mathf.Clamp(Mathf.RoundToInt(local.z / scale.z), 0, last);
            return terrainData.GetHeight(x, y);
        }
    }
}
