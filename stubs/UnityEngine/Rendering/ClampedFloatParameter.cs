// Stand-in for UnityEngine.Rendering.ClampedFloatParameter: a float kept between min and max.
namespace UnityEngine.Rendering
{
    public class ClampedFloatParameter : FloatParameter
    {
        float m_Value;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min; this.max = max; this.value = value;
        }

        public float min { get; }
        public float max { get; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}
