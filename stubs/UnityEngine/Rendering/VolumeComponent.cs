// Stand-in for UnityEngine.Rendering.VolumeComponent: one set of post-processing overrides in a profile.
namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }
}
