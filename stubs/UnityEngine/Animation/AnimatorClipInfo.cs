// Stand-in for UnityEngine.AnimatorClipInfo: values only.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
        public float weight { get; set; }
    }
}
