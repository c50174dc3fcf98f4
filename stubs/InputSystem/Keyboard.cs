// Stand-in for the Input System's Keyboard: key states a test can set, `current` is the one keyboard.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Starts non-null and is settable; the Input System's is read-only and null without a
        /// keyboard.
        /// </summary>
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!_keys.TryGetValue(key, out var control))
                    _keys[key] = control = new KeyControl { keyCode = key, device = this, name = key.ToString() };
                return control;
            }
        }

        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl wKey => this[Key.W];
        public KeyControl aKey => this[Key.A];
        public KeyControl sKey => this[Key.S];
        public KeyControl dKey => this[Key.D];
    }
}
