// Stand-in for the Input System's InputDevice: the base of the keyboard, mouse and gamepad stand-ins.
namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        public bool added { get; set; } = true;
    }
}
