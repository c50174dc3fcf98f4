// Stand-in for UnityEngine.Rendering.ColorParameter: an overridable colour of a volume component.
namespace UnityEngine.Rendering
{
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }

        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState) { }
    }
}
