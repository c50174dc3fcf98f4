// Stand-in for UnityEngine.Rendering.FloatParameter: an overridable float of a volume component.
namespace UnityEngine.Rendering
{
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }
}
