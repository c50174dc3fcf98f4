// Stand-in for UnityEngine.Rendering.Volume: a post-processing volume and its profile.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        VolumeProfile m_Profile;

        public bool isGlobal { get; set; } = true;
        public float weight { get; set; } = 1f;
        public float priority { get; set; }
        public VolumeProfile sharedProfile { get; set; }
        public VolumeProfile profile
        {
            // Returns sharedProfile itself; Unity makes a copy of it on first access.
            get => m_Profile ??= sharedProfile != null ? sharedProfile : ScriptableObject.CreateInstance<VolumeProfile>();
            set => m_Profile = value;
        }
    }
}
