/*
 * Configures MaterialEffectHandlerBase with one emission color, emission intensity and speed
 * property plus the mode property.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class StageLightMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Uses exactly the same property names as XburnStageFloorEffectHandler and passes no speed
        /// transform.
        /// </summary>
        public StageLightMTLHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_EmissionColor" }, 
            intensityProperties: new[] { "_EmissionIntensity" }, 
            speedProperties: new[] { "_Speed" })
        {
        }
    }
}
