// Stand-in for UnityEngine.LowLevel.PlayerLoop: holds the current player loop that EngineLoop runs each frame.
namespace UnityEngine.LowLevel
{
    public static class PlayerLoop
    {
        static PlayerLoopSystem? s_Current;

        public static PlayerLoopSystem GetDefaultPlayerLoop() => EngineLoop.DefaultPlayerLoop();
        public static PlayerLoopSystem GetCurrentPlayerLoop() => s_Current ?? (s_Current = GetDefaultPlayerLoop()).Value;
        public static void SetPlayerLoop(PlayerLoopSystem loop) { s_Current = loop; }
    }
}
