// Stand-in for UnityEngine.AnimationState (legacy Animation): one clip's play values.
namespace UnityEngine
{
    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
    }
}
