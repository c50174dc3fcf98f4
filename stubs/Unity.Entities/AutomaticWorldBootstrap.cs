// Stand-in for Unity.Entities' automatic bootstrap: before the first scene loads, the default World is created with
// every auto-created system and put into the player loop (unless UNITY_DISABLE_AUTOMATIC_SYSTEM_BOOTSTRAP is set).
using UnityEngine;

namespace Unity.Entities
{
    public static class AutomaticWorldBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            if (System.Environment.GetEnvironmentVariable("UNITY_DISABLE_AUTOMATIC_SYSTEM_BOOTSTRAP") == "1") return;
            World.DefaultGameObjectInjectionWorld?.Dispose();
            World world = DefaultWorldInitialization.Initialize("Default World");
            ScriptBehaviourUpdateOrder.AppendWorldToCurrentPlayerLoop(world);
        }
    }
}
