using Elrenex.GPUInstancing;

namespace Elrenex.GPUInstancing
{
    public sealed class ScreenBMTLHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Two colour blend ends share one intensity; the noise scroll and colour lerp both take
        /// the speed value.
        /// </summary>
        public ScreenBMTLHandler() : base(
            modes: new[] {"_Mode"}, 
            colors: new[] { "_Emissive_ColorBlend_A", "_Emissive_ColorBlend_B" }, 
            intensities: new[] { "_Emissive_Intensity_3" }, 
            scrollSpeeds: new[] { "_NoiseScrollSpeed", "_ColorLerpSpeed" })
        {
        }
    }
}
