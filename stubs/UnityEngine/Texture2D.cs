// Stand-in for UnityEngine.Texture2D: a texture of a given size; pixels are not kept.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public void SetPixels(Color[] colors) { }
    }
}
