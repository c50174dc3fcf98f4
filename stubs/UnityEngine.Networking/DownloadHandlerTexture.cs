// Stand-in for Unity's DownloadHandlerTexture: keeps the image bytes; the texture is a plain object.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;

        public DownloadHandlerTexture() { }

        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture => _texture ??= new Texture2D(2, 2);

        public static Texture2D GetContent(UnityWebRequest www) => (www?.downloadHandler as DownloadHandlerTexture)?.texture;
    }
}
