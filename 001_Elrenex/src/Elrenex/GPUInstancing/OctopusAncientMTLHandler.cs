/*
 * Configures MaterialEffectHandlerBase with shader property names for two emissive groups, each
 * with its own blend colors, intensity and speeds.
 */
using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class OctopusAncientMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Lists four color, two intensity and four speed names; unlike the kelp and stage
        /// handlers, it passes no speed transform.
        /// </summary>
        public OctopusAncientMTLHandler() : base(
            modeProperties: new[] {"_Mode"}, 
            colorProperties: new[] { "_Emissive_01_ColorBlend_A", "_Emissive_01_ColorBlend_B", "_Emissive_02_ColorBlend_A", "_Emissive_02_ColorBlend_B" }, 
            intensityProperties: new[] { "_Emissive_01_Intensity", "_Emissive_02_Intensity" }, 
            speedProperties: new[] { "_Emissive_01_ColorLerpSpeed", "_Emissive_02_ColorLerpSpeed", "_Emissive_01_Scroll_Mask_Speed", "_Emissive_02_Scroll_Mask_Speed" })
        {
        }
    }
}
