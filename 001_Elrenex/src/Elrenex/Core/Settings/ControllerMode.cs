/*
 * Lists the controller handedness choices: default, right-handed or left-handed.
 */
namespace Elrenex.Core.Settings
{
    public enum ControllerMode
    {
        Default,
        RightHanded,
        LeftHanded
    }
}
