// Stand-in for UnityEngine.AvatarMask: which body parts a layer animates.
namespace UnityEngine
{
    public class AvatarMask : Object { }
}
