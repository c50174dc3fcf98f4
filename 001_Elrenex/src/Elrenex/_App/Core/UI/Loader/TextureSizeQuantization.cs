/*
 * Texture size rounding choices: none, multiples of 32 or 64, power of two.
 */
namespace Elrenex._App.Core.UI.Loader
{
    public enum TextureSizeQuantization
    {
        None = 0,
        MultipleOf32 = 1,
        MultipleOf64 = 2,
        PowerOfTwo = 3
    }

}
