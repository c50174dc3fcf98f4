// Stand-in for Ready Player Me's AvatarAnimationHelper: gives a loaded avatar an Animator.
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public static class AvatarAnimationHelper
    {
        public static void SetupAnimator(AvatarMetadata avatarMetadata, GameObject avatar)
        {
            if (avatar.GetComponent<Animator>() == null) avatar.AddComponent<Animator>();
        }
    }
}
