using System;
using System.Collections;
using UnityEngine;

namespace Elrenex.Shared.Utils
{
    /// <summary>
    /// Runs an action after a delay on the owner's coroutines, so it is dropped if the owner is
    /// destroyed or disabled first.
    /// </summary>
    public static class TaskUtil
    {
        public static Coroutine Delay(MonoBehaviour owner, Action action, float seconds)
        {
            return owner.StartCoroutine(DelayRoutine(action, seconds));
        }

        private static IEnumerator DelayRoutine(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action?.Invoke();
        }
    }
}
