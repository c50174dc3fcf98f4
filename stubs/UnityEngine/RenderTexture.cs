// Stand-in for UnityEngine.RenderTexture: a render target of a given size; nothing is drawn into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }
        public bool IsCreated() => true;
        public bool Create() => true;
        public void Release() { }
    }
}
