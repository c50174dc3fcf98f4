// Stand-in for UnityEngine.AnimatorStateInfo: values only.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        public int shortNameHash { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; }
        public float speed { get; set; }
        public float speedMultiplier { get; set; }
        public int tagHash { get; set; }
        public bool loop { get; set; }
        public bool IsName(string name) => Animator.StringToHash(name) == fullPathHash || Animator.StringToHash(name) == shortNameHash;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }
}
