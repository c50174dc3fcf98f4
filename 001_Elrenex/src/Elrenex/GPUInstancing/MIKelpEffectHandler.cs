/*
 * Configures MaterialEffectHandlerBase with one shader property name each for mode, color,
 * intensity and speed.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class MIKelpEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// The speed transform flips the sign of its input, so a speed of 1.5 is handed over as
        /// -1.5.
        /// </summary>
        public MIKelpEffectHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_lighColor" }, 
            intensityProperties: new[] { "_GlowCutoff" }, 
            speedProperties: new[] { "_SpeedGradien" },
            speedTransform: value => -value)
        {
        }
    }
}
