// Stand-in for UnityEngine.RuntimeAnimatorController: a plain asset with its clips.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
