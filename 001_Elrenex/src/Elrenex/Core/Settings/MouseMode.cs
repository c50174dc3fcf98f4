/*
 * Lists the mouse modes, of which Default is the only one.
 */
namespace Elrenex.Core.Settings
{
    public enum MouseMode
    {
        Default
    }
}
