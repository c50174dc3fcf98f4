// Stand-in for UnityEngine.TerrainData: a square heightmap (0..1 heights) over a size in metres.
namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        int m_Resolution = 33;
        float[,] m_Heights = new float[33, 33];
        Vector3 m_Size = new Vector3(1000f, 600f, 1000f);

        public int heightmapResolution
        {
            get => m_Resolution;
            // Any value of 2 or more is kept; Unity rounds to a power of two plus one.
            set { m_Resolution = Mathf.Max(2, value); m_Heights = new float[m_Resolution, m_Resolution]; }
        }

        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 heightmapScale => new Vector3(m_Size.x / (m_Resolution - 1), m_Size.y, m_Size.z / (m_Resolution - 1));
        public TerrainLayer[] terrainLayers { get; set; } = new TerrainLayer[0];
        public Texture2D[] alphamapTextures { get; set; } = new Texture2D[0];

        /// <summary>Heights indexed [y, x] (row, column), as the engine does.</summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                result[y, x] = m_Heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
            for (int x = 0; x < heights.GetLength(1); x++)
                m_Heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
        }

        public float GetHeight(int x, int y) => m_Heights[y, x] * m_Size.y;
    }
}
