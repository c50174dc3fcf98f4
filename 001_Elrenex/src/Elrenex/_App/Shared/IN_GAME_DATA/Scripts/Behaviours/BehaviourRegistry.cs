using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Behaviours
{
    /// <summary>
    /// Keeps the in-game behaviours that are enabled: a behaviour enters on InternalOnEnable and leaves on
    /// InternalOnDisable, so others can find it without depending on the order of Awake.
    /// </summary>
    public static class BehaviourRegistry
    {
        private static readonly HashSet<MonoBehaviour> Enabled = new HashSet<MonoBehaviour>();

        public static IReadOnlyCollection<MonoBehaviour> EnabledBehaviours => Enabled;

        public static void InternalOnEnable(this MonoBehaviour behaviour) => Enabled.Add(behaviour);

        public static void InternalOnDisable(this MonoBehaviour behaviour) => Enabled.Remove(behaviour);
    }
}
