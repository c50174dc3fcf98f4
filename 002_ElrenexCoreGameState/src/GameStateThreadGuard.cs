using System.Threading;
using UnityEngine;

namespace Elrenex.Core.GameState
{
    /// <summary>
    /// Tells whether code runs on the thread that started the game.
    /// </summary>
    public static class GameStateThreadGuard
    {
        private static int _mainThreadId = Thread.CurrentThread.ManagedThreadId;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CaptureMainThread()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
