using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class STONEThroneLightMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// "_A" and "_B" are the two colours; glow and colour shift both take the speed value.
        /// </summary>
        public STONEThroneLightMTLHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_A", "_B" }, 
            intensities: new[] { "_GlowIntensity" }, 
            scrollSpeeds: new[] { "_GlowSpeed", "_ColorShiftSpeed" })
        {
        }
    }
}
