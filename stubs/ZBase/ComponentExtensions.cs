// Stand-in for ZBase.UnityScreenNavigator's component extension: get a component on the same object or add it.
using UnityEngine;

namespace ZBase.UnityScreenNavigator.Foundation
{
    public static class ComponentExtensions
    {
        public static bool TryGetOrAddComponent<T>(this Component self, ref T component) where T : Component
        {
            if (component != null) return true;
            component = self.GetComponent<T>();
            if (component == null) component = self.gameObject.AddComponent<T>();
            return component != null;
        }
    }
}
