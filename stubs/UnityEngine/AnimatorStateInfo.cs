// Stand-in for UnityEngine.AnimatorStateInfo: the state a layer is playing and how far.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;

        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }

        public bool IsName(string name) => m_Name != null && (m_Name == name || m_Name.EndsWith("." + name) || Animator.StringToHash(name) == fullPathHash);
    }
}
