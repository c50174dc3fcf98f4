// Stand-in for the Input System's Gamepad: two sticks a test can set; no gamepad is attached by default.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; set; }

        public Vector2Control leftStick { get; } = new Vector2Control();
        public Vector2Control rightStick { get; } = new Vector2Control();
    }
}
