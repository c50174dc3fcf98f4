// Stand-in for Unity's SpriteAtlas: an asset reference; nothing reads sprites from it.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object { }
}
