// Stand-in for UnityEngine.RenderTextureDescriptor.
namespace UnityEngine
{
    /// <summary>
    /// Unity's descriptor has more settings, such as dimension and volumeDepth.
    /// </summary>
    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        { this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; msaaSamples = 1; }
    }
}
