// Stand-in for UnityEngine.Sprite: an image asset.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Rect rect { get; set; }
    }
}
