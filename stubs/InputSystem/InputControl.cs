// Stand-in for the Input System's InputControl: the base of a device's controls.
namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public InputDevice device { get; set; }
        public string name { get; set; }
    }
}
