/*
 * Configures MaterialEffectHandlerBase with one shader property name each for mode, color,
 * intensity and speed.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class MIStageRockEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// The speed transform negates its input, turning 0.5 into -0.5, the same as the kelp and
        /// column handlers.
        /// </summary>
        public MIStageRockEffectHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_lighColor" }, 
            intensityProperties: new[] { "_GlowCutoff" }, 
            speedProperties: new[] { "_SpeedGradien" },
            speedTransform: value => -value)
        {
        }
    }
}
