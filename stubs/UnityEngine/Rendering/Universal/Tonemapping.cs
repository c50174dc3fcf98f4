// Stand-in for URP's Tonemapping post-processing override: the chosen mode; nothing is drawn.
namespace UnityEngine.Rendering.Universal
{
    public sealed class Tonemapping : VolumeComponent
    {
        public VolumeParameter<TonemappingMode> mode = new VolumeParameter<TonemappingMode>(TonemappingMode.None);
    }
}
