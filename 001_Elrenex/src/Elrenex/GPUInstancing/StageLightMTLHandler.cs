using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class StageLightMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// One property per role with no valueSetter, so speeds are written unchanged.
        /// </summary>
        public StageLightMTLHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_EmissionColor" }, 
            intensities: new[] { "_EmissionIntensity" }, 
            scrollSpeeds: new[] { "_Speed" })
        {
        }
    }
}
