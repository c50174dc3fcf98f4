// Stand-in for UnityEngine.TerrainLayer: a terrain surface texture.
namespace UnityEngine
{
    public sealed class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
        public Texture2D normalMapTexture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
    }
}
