// Stand-in for UnityEngine.PlayerLoop.PreLateUpdate: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct PreLateUpdate
    {
        public struct ScriptRunBehaviourLateUpdate { }
    }
}
