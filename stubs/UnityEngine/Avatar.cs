// Stand-in for UnityEngine.Avatar: a rig description for the Animator.
namespace UnityEngine
{
    public class Avatar : Object
    {
        public bool isHuman { get; set; } = true;
        public bool isValid { get; set; } = true;
    }
}
