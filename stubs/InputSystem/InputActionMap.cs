// Stand-in for the Input System's InputActionMap: named actions, made on first lookup.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        private readonly Dictionary<string, InputAction> _actions = new Dictionary<string, InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }
        public IEnumerable<InputAction> actions => _actions.Values;

        /// <summary>
        /// Unknown names make a new action here; the Input System returns null or throws instead.
        /// </summary>
        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            if (!_actions.TryGetValue(actionName, out var action))
            {
                _actions[actionName] = action = new InputAction(actionName);
                if (enabled) action.Enable();
            }
            return action;
        }

        public void Enable() { enabled = true; foreach (var a in _actions.Values) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in _actions.Values) a.Disable(); }
    }
}
