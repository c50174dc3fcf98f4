using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class MIStageLighColumnEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Same property names and negated speed as the kelp handler, so a speed of 1.5 is written
        /// as -1.5.
        /// </summary>
        public MIStageLighColumnEffectHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_lighColor" }, 
            intensities: new[] { "_GlowCutoff" }, 
            scrollSpeeds: new[] { "_SpeedGradien" },
            valueSetter: value => -value)
        {
        }
    }
}
