/*
 * Lists the effect intensity levels a user can pick: off, medium or high.
 */
namespace Elrenex.Core.Settings
{
    public enum EffectIntensityLevel
    {
        Off,
        Medium,
        High
    }
}
