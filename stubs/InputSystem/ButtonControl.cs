// Stand-in for the Input System's ButtonControl (UnityEngine.InputSystem.Controls): a button a test can press; like an input event, a press counts for the next frame.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => _releasedFrame == Time.frameCount;
        public float ReadValue() => isPressed ? 1f : 0f;

        public void SetPressed(bool pressed)
        {
            if (pressed && !isPressed) _pressedFrame = Time.frameCount + 1;
            if (!pressed && isPressed) _releasedFrame = Time.frameCount + 1;
            isPressed = pressed;
        }
    }
}
