// Stand-in for Ready Player Me's AvatarConfig asset: how an avatar is requested.
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public class AvatarConfig : ScriptableObject
    {
        public int TextureSize = 1024;
        public bool UseHands = true;
    }
}
