// Stand-in for the Input System's Vector2Control (UnityEngine.InputSystem.Controls): a 2D value a test can set.
namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl
    {
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }
}
