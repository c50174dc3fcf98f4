// Stand-in for UnityEngine.AnimationClip: a named clip with a length.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 30f;
        public bool legacy { get; set; }
    

        public void SampleAnimation(GameObject go, float time) { }
    }
}
