/*
 * Configures MaterialEffectHandlerBase with one emission color, emission intensity and speed
 * property plus the mode property.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class XburnStageFloorEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Property names are identical to StageLightMTLHandler, and no speed transform is
        /// supplied.
        /// </summary>
        public XburnStageFloorEffectHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_EmissionColor" }, 
            intensityProperties: new[] { "_EmissionIntensity" }, 
            speedProperties: new[] { "_Speed" })
        {
        }
    }
}
