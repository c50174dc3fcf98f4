// Stand-in for URP's Bloom post-processing override.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Holds only five of URP's bloom settings; URP's dirt-texture and filtering settings are
    /// absent.
    /// </summary>
    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public MinFloatParameter clamp = new MinFloatParameter(65472f, 0f);
        public ColorParameter tint = new ColorParameter(Color.white, false, false, true);
    }
}
