// Stand-in for UnityEngine.PlayerLoop.FixedUpdate: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct FixedUpdate
    {
        public struct ScriptRunBehaviourFixedUpdate { }
        public struct ScriptRunDelayedFixedFrameRate { }
    }
}
