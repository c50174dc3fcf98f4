// Stand-in for UnityEngine.PlayerLoop.Update: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct Update
    {
        public struct ScriptRunBehaviourUpdate { }
        public struct ScriptRunDelayedDynamicFrameRate { }
        public struct ScriptRunDelayedTasks { }
    }
}
