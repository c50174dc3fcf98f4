/*
 * Configures MaterialEffectHandlerBase with one mode name, two color names, one intensity name and
 * two speed names.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class STONEThroneLightMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// No speed transform is passed, unlike the handlers that negate their speed values.
        /// </summary>
        public STONEThroneLightMTLHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_A", "_B" }, 
            intensityProperties: new[] { "_GlowIntensity" }, 
            speedProperties: new[] { "_GlowSpeed", "_ColorShiftSpeed" })
        {
        }
    }
}
