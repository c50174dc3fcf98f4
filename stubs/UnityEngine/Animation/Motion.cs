// Stand-in for UnityEngine.Motion: base of animation clips.
namespace UnityEngine
{
    public class Motion : Object
    {
        public float averageDuration => 0f;
        public bool isLooping { get; set; }
    }
}
