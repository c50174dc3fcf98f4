// Stand-in for UnityEngine.RuntimeAnimatorController: an animator controller asset and its clips.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
