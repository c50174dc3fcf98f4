/*
 * Configures MaterialEffectHandlerBase with two mode properties, two colors, two intensities and a
 * single speed name.
 */
namespace Elrenex.GPUInstancing
{
    public sealed class OctopusEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// This is the only handler here that passes two mode property names instead of one.
        /// </summary>
        public OctopusEffectHandler() : base(
            modeProperties: new[] {"_Mode", "_ModeBlend"}, 
            colorProperties: new[] { "_DEFAULT_Color", "_MODE_1_Color" }, 
            intensityProperties: new[] { "_DEFAULT_Intensity", "_MODE_1_Intensity" }, 
            speedProperties: new[] { "_MODE_1_Speed" })
        {
        }
    }
}
