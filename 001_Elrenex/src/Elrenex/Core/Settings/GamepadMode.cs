/*
 * Lists the gamepad modes, of which Default is the only one.
 */
namespace Elrenex.Core.Settings
{
    public enum GamepadMode
    {
        Default
    }
}
