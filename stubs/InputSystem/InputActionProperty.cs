// Stand-in for the Input System's InputActionProperty: an action given directly or through a reference.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputActionProperty
    {
        private InputAction _action;
        private InputActionReference _reference;

        public InputActionProperty(InputAction action) { _action = action; _reference = null; }
        public InputActionProperty(InputActionReference reference) { _action = null; _reference = reference; }

        /// <summary>A scene's embedded action is never null: an unset one is an action with no bindings.</summary>
        public InputAction action => _reference != null ? _reference.action : (_action ??= new InputAction());
        public InputActionReference reference => _reference;
    }
}
