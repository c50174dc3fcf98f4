// Stand-in for the Input System's KeyControl (UnityEngine.InputSystem.Controls): one keyboard key.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; set; }
    }
}
