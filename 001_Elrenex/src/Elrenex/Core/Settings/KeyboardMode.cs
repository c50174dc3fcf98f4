/*
 * Lists the keyboard layouts a user can choose: default, advance or numpad.
 */
namespace Elrenex.Core.Settings
{
    public enum KeyboardMode
    {
        Default,
        Advance,
        Numpad
    }
}
