/*
 * Before the first scene loads, wraps Unity's current log handler in a filter. The filter drops
 * formatted log calls when the format string, or any argument that is a string, starts with one of
 * a fixed set of prefixes. The wrapper calls back into ShouldSuppress and ShouldSuppressAny, while
 * exceptions pass through unfiltered.
 */
using System;
using UnityEngine;

namespace Elrenex._App.Core.LogHelper
{
    /// <summary>
    /// Hides every log line from StageLight / Stagelight / VLBE code paths by filtering at Debug.unityLogger.
    /// </summary>
    public static class StageLightVlbeLogSilencer
    {
        /// <summary>
        /// Matching is ordinal and case-sensitive, which is why both the "[StageLight" and
        /// "[Stagelight" spellings are listed.
        /// </summary>
        private static readonly string[] SuppressedPrefixes =
        {
            "[STAGE_LIGHT_SYSTEM_RUNTIME]",
            "[STAGE_LIGHT_LIFECYCLE_DIAG]",
            "[VLBE",
            "[StageLight",
            "[Stagelight"
        };

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Install()
        {
            // Skips wrapping when the filter is already installed, so repeated calls never nest
            // wrappers.
            if (Debug.unityLogger.logHandler is StageLightVlbeFilteredLogHandler)
                return;

            Debug.unityLogger.logHandler = new StageLightVlbeFilteredLogHandler(Debug.unityLogger.logHandler);
        }

        public static bool ShouldSuppressAny(object[] values)
        {
            if (values == null)
                return false;

            for (var i = 0; i < values.Length; i++)
            {
                if (ShouldSuppress(values[i]))
                    return true;
            }

            return false;
        }

        public static bool ShouldSuppress(object message)
        {
            // Values that are not strings, including null and numbers, are never suppressed.
            return message is string text && ShouldSuppressText(text);
        }

        private static bool ShouldSuppressText(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            // "[VLBE] beam" matches the "[VLBE" prefix, but " [VLBE] beam" does not, because a
            // leading space breaks StartsWith.
            for (var i = 0; i < SuppressedPrefixes.Length; i++)
            {
                if (message.StartsWith(SuppressedPrefixes[i], StringComparison.Ordinal))
                    return true;
            }

            return false;
        }
    }
}
