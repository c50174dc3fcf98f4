using System;
using System.Collections;
using UnityEngine;

namespace Elrenex.Shared.Utils
{
    /// <summary>Runs an action after a delay on the owner's coroutines, so it does not run once the owner is gone.</summary>
    public static class TaskUtil
    {
        public static Coroutine Delay(MonoBehaviour owner, Action action, float seconds)
        {
            if (owner == null || action == null) return null;
            return owner.StartCoroutine(DelayRoutine(action, seconds));
        }

        private static IEnumerator DelayRoutine(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
