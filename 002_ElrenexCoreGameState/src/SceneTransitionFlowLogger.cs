/*
 * Writes one warning-level Unity log line per scene transition step. Each line carries a running
 * sequence number, the frame, seconds elapsed and whether the caller is on the main thread.
 * Callers pass a phase and state, and details are appended only when they are not blank.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Elrenex.Core.GameState
{
    public static class SceneTransitionFlowLogger
    {
        public const bool Enabled = true;

        private const string Prefix = "[SceneTransition.Flow]";
        /// <summary>
        /// Started during type initialization, so t counts from then rather than from application
        /// start.
        /// </summary>
        private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();
        private static int _sequence;

        public static void Log(string phase, string state, string details = null, Object context = null)
        {
            if (!Enabled)
                return;

            var frame = Time.frameCount;
            // Incremented before use, so the first message shows seq=1.
            var seq = ++_sequence;
            // Converts milliseconds to seconds: 1234 ms becomes t=1.234s with the F3 format.
            var elapsed = Stopwatch.ElapsedMilliseconds / 1000f;
            var threadIsMain = GameStateThreadGuard.IsMainThread;
            var message = $"{Prefix} seq={seq}, phase={phase}, state={state}, mainThread={threadIsMain}, frame={frame}, t={elapsed:F3}s";
            if (!string.IsNullOrWhiteSpace(details))
                message += $", details={details}";

            Debug.LogWarning(message, context);
        }
    }
}
