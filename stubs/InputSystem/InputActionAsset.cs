// Stand-in for the Input System's InputActionAsset: named action maps that enable and disable together.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        private readonly Dictionary<string, InputActionMap> _maps = new Dictionary<string, InputActionMap>();

        public bool enabled { get; private set; }

        /// <summary>
        /// Unknown names make a new map here; the Input System returns null or throws.
        /// </summary>
        public InputActionMap FindActionMap(string mapName, bool throwIfNotFound = false)
        {
            if (!_maps.TryGetValue(mapName, out var map))
            {
                _maps[mapName] = map = new InputActionMap(mapName);
                if (enabled) map.Enable();
            }
            return map;
        }

        public void Enable() { enabled = true; foreach (var m in _maps.Values) m.Enable(); }
        public void Disable() { enabled = false; foreach (var m in _maps.Values) m.Disable(); }
    }
}
