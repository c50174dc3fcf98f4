// Stand-in for UnityEngine.Texture2D: a texture of a given size with its pixels in memory; LoadImage reads the size of a PNG/JPEG and keeps its bytes.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        Color32[] m_Pixels = new Color32[0];
        internal byte[] m_Encoded;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1) { }
        public bool isReadable => true;
        void Init(int w, int h) { width = w; height = h; m_Pixels = new Color32[System.Math.Max(0, w * h)]; }
        Color32[] Pixels { get { if (m_Pixels.Length != width * height) m_Pixels = new Color32[System.Math.Max(0, width * height)]; return m_Pixels; } }
        /// <summary>
        /// A new 4x4 texture on each call; Unity hands out the same shared one.
        /// </summary>
        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);
        public static Texture2D grayTexture => Filled(Color.gray);
        static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); var a = t.Pixels; for (int i = 0; i < a.Length; i++) a[i] = c; return t; }
        public bool Reinitialize(int width, int height) { Init(width, height); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height); this.format = format; return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public Color GetPixel(int x, int y) => Pixels.Length == 0 ? Color.clear : (Color)Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// Takes one pixel, clamped at the edges, with no blending of neighbours as in Unity.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * width), (int)(v * height));
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color; }
        public Color[] GetPixels() => System.Array.ConvertAll(Pixels, c => (Color)c);
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels(Color[] colors) { var a = Pixels; for (int i = 0; i < System.Math.Min(colors.Length, a.Length); i++) a[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { System.Array.Copy(colors, Pixels, System.Math.Min(colors.Length, Pixels.Length)); }
        public void Compress(bool highQuality) { }
        /// <summary>
        /// Leaves the pixels unchanged; Unity copies them from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        /// <summary>Reads the size from a PNG or JPEG header and keeps the bytes (no decoding).</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            int w = 0, h = 0;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) { h = (data[i + 5] << 8) | data[i + 6]; w = (data[i + 7] << 8) | data[i + 8]; break; }
                    i += 2 + len;
                }
            }
            else return false;
            if (w <= 0 || h <= 0 || (long)w * h > 64L * 1024 * 1024) return false;
            Init(w, h);
            m_Encoded = data;
            return true;
        }
        /// <summary>
        /// Gives back the bytes last loaded, or an empty array, ignoring pixels set since; Unity
        /// encodes the current pixels.
        /// </summary>
        public byte[] EncodeToPNG() => m_Encoded ?? new byte[0];
        public byte[] EncodeToJPG() => m_Encoded ?? new byte[0];
        public byte[] EncodeToJPG(int quality) => EncodeToJPG();
        public void LoadRawTextureData(Unity.Collections.NativeArray<byte> data) { }
    }
}
