// Stand-in for URP's Vignette post-processing override: colour, intensity, smoothness and rounding values; nothing is drawn.
namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black, false, false, true);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public VolumeParameter<bool> rounded = new VolumeParameter<bool>(false);
    }
}
