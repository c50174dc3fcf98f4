// Stand-in for UnityEngine.Rendering.MinFloatParameter: a float kept at or above min.
namespace UnityEngine.Rendering
{
    public class MinFloatParameter : FloatParameter
    {
        float m_Value;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min; this.value = value;
        }

        public float min { get; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
}
