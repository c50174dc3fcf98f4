/*
 * Configures MaterialEffectHandlerBase with one shader property name each for mode, color,
 * intensity and speed.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class MIStageLighColumnEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// The property names and sign-flipping speed transform match MIKelpEffectHandler, so 2
        /// becomes -2 here too.
        /// </summary>
        public MIStageLighColumnEffectHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_lighColor" }, 
            intensityProperties: new[] { "_GlowCutoff" }, 
            speedProperties: new[] { "_SpeedGradien" },
            speedTransform: value => -value)
        {
        }
    }
}
