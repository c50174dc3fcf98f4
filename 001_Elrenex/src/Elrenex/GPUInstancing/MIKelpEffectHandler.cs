using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class MIKelpEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Speed values are negated before being set, so a scroll speed of 2 reaches
        /// "_SpeedGradien" as -2.
        /// </summary>
        public MIKelpEffectHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_lighColor" }, 
            intensities: new[] { "_GlowCutoff" }, 
            scrollSpeeds: new[] { "_SpeedGradien" },
            valueSetter: value => -value)
        {
        }
    }
}
