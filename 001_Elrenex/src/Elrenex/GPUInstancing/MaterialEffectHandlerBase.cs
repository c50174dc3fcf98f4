/*
 * Three sealed material-effect handlers, each passing MaterialEffectHandlerBase the shader
 * property names to use for mode, color, intensity and speed.
 */
using UnityEngine;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// The only handler here with two color and two speed properties and no speedTransform.
    /// </summary>
    public sealed class AncientHeadEffectHandler : MaterialEffectHandlerBase
    {
        public AncientHeadEffectHandler() : base(
            modeProperties: new[] { 
                "_Mode"
            },
            colorProperties: new[] {
                "_Emissive_ColorBlend_A",
                "_Emissive_ColorBlend_B"
            },
            intensityProperties: new[]
            {
                "_Emissive_Intensity_3"
            },
            speedProperties: new[] {
                "_ColorLerpSpeed",
                "_NoiseScrollSpeed",
            }
        )
        { }
    }

    /// <summary>
    /// Both BeginCelling handlers name the same properties and pass a speedTransform that flips the
    /// sign of each speed value, e.g. 2 becomes -2.
    /// </summary>
    public sealed class MIBeginCelling02EffectHandler : MaterialEffectHandlerBase
    {
        public MIBeginCelling02EffectHandler() : base(
            modeProperties: new[] {
                "_Mode"
            },
            colorProperties: new[] {
                "_lighColor"
            },
            intensityProperties: new[]
            {
                "_GlowCutoff"
            },
            speedProperties: new[] {
                "_SpeedGradien"
            },
            speedTransform: value => -value   // negate
        )
        { }
    }

    public sealed class MIBeginCelling03EffectHandler : MaterialEffectHandlerBase
    {
        public MIBeginCelling03EffectHandler() : base(
            modeProperties: new[] {
                "_Mode"
            },
            colorProperties: new[] {
                "_lighColor"
            },
            intensityProperties: new[]
            {
                "_GlowCutoff"
            },
            speedProperties: new[] {
                "_SpeedGradien"
            }
            ,
            speedTransform: value => -value   // negate
        )
        { }
    }
}
