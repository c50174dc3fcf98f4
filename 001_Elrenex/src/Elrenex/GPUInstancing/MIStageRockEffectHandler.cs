using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class MIStageRockEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Uses the kelp property set; the valueSetter flips the sign, so 0 stays 0 and -3 becomes
        /// 3.
        /// </summary>
        public MIStageRockEffectHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_lighColor" }, 
            intensities: new[] { "_GlowCutoff" }, 
            scrollSpeeds: new[] { "_SpeedGradien" },
            valueSetter: value => -value)
        {
        }
    }
}
