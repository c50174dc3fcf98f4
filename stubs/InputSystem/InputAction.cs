// Stand-in for the Input System's InputAction: a plain action whose value and phase a test or device stand-in sets; the callbacks run at once and the this-frame queries answer for the next frame, as the input update runs at a frame's start.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private object _value;
        private bool _pressed;
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;
        private int _performedFrame = -1;

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }
        public bool triggered => WasPerformedThisFrame();
        public List<InputControl> controls { get; } = new List<InputControl>();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;

        public bool IsPressed() => _pressed;
        public bool WasPressedThisFrame() => _pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => _releasedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => _performedFrame == Time.frameCount;

        public void Reset()
        {
            _value = null;
            _pressed = false;
        }

        /// <summary>Sets the value as a device would; a non-default value starts and performs, a default one cancels.</summary>
        public void SetValue(object value)
        {
            _value = value;
            var active = value != null && !value.Equals(Activator.CreateInstance(value.GetType()));
            if (active && !_pressed)
            {
                _pressed = true;
                _pressedFrame = _performedFrame = Time.frameCount + 1;
                started?.Invoke(new CallbackContext(this));
                performed?.Invoke(new CallbackContext(this));
            }
            else if (active)
            {
                _performedFrame = Time.frameCount + 1;
                performed?.Invoke(new CallbackContext(this));
            }
            else if (_pressed)
            {
                _pressed = false;
                _releasedFrame = Time.frameCount + 1;
                canceled?.Invoke(new CallbackContext(this));
            }
        }

        /// <summary>A button press and release within one frame.</summary>
        public void Trigger()
        {
            SetValue(1f);
            SetValue(0f);
        }

        public struct CallbackContext
        {
            public CallbackContext(InputAction action) { this.action = action; }
            public InputAction action { get; }
            public bool performed => action != null && action._pressed;
            public bool canceled => action != null && !action._pressed;
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
            public bool ReadValueAsButton() => action.IsPressed();
        }
    }
}
