// Stand-in for Ready Player Me's AvatarData component: the metadata of the avatar it sits on.
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public class AvatarData : MonoBehaviour
    {
        public string AvatarId;
        public AvatarMetadata AvatarMetadata = new AvatarMetadata();
    }
}
