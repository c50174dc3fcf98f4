// Stand-in for the Input System's static InputSystem: device lookup and the after-update hook.
using System;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static event Action onAfterUpdate;

        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice
        {
            if (typeof(TDevice) == typeof(Keyboard)) return Keyboard.current as TDevice;
            if (typeof(TDevice) == typeof(Mouse)) return Mouse.current as TDevice;
            if (typeof(TDevice) == typeof(Gamepad)) return Gamepad.current as TDevice;
            return null;
        }

        /// <summary>Raises onAfterUpdate, as the input system does once per frame.</summary>
        public static void Update() => onAfterUpdate?.Invoke();
    }
}
