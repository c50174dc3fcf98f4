using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class XburnStageFloorEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Same property names as the stage light handler; speeds are written without a
        /// valueSetter.
        /// </summary>
        public XburnStageFloorEffectHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_EmissionColor" }, 
            intensities: new[] { "_EmissionIntensity" }, 
            scrollSpeeds: new[] { "_Speed" })
        {
        }
    }
}
