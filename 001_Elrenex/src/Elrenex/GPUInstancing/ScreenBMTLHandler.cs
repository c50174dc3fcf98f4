/*
 * Configures MaterialEffectHandlerBase with one mode name, two emissive blend color names, one
 * intensity name and two speed names.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class ScreenBMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// No speed transform is given here, in contrast to the kelp, column and rock handlers.
        /// </summary>
        public ScreenBMTLHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_Emissive_ColorBlend_A", "_Emissive_ColorBlend_B" }, 
            intensityProperties: new[] { "_Emissive_Intensity_3" }, 
            speedProperties: new[] { "_NoiseScrollSpeed", "_ColorLerpSpeed" })
        {
        }
    }
}
