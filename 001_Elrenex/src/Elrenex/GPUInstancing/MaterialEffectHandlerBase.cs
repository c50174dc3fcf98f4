using UnityEngine;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// Lists the shader property names this material uses for each role the base handler sets.
    /// </summary>
    public sealed class AncientHeadEffectHandler : MaterialEffectHandlerBase
    {
        public AncientHeadEffectHandler() : base(
            zeionMaterialNames: new[] { 
                "_Mode"
            },
            baseColorNames: new[] {
                "_Emissive_ColorBlend_A",
                "_Emissive_ColorBlend_B"
            },
            opacityNames: new[]
            {
                "_Emissive_Intensity_3"
            },
            animationVectorNames: new[] {
                "_ColorLerpSpeed",
                "_NoiseScrollSpeed",
            }
        )
        { }
    }

    public sealed class MIBeginCelling02EffectHandler : MaterialEffectHandlerBase
    {
        public MIBeginCelling02EffectHandler() : base(
            zeionMaterialNames: new[] {
                "_Mode"
            },
            baseColorNames: new[] {
                "_lighColor"
            },
            opacityNames: new[]
            {
                "_GlowCutoff"
            },
            animationVectorNames: new[] {
                "_SpeedGradien"
            },
            animationSpeedConverterDegreePerSec: value => -value   // negate
        )
        { }
    }

    public sealed class MIBeginCelling03EffectHandler : MaterialEffectHandlerBase
    {
        public MIBeginCelling03EffectHandler() : base(
            zeionMaterialNames: new[] {
                "_Mode"
            },
            baseColorNames: new[] {
                "_lighColor"
            },
            opacityNames: new[]
            {
                "_GlowCutoff"
            },
            animationVectorNames: new[] {
                "_SpeedGradien"
            }
            ,
            animationSpeedConverterDegreePerSec: value => -value   // negate
        )
        { }
    }
}
