/*
 * Input platforms, with Auto at zero as the default value.
 */
namespace Elrenex.Features.Client.Managers
{
    public enum InputPlatform
    {
        Auto = 0,
        VR = 1,
        Editor = 2,
        StandalonePC = 3,
        Mobile = 4
    }
}
