// Stand-in for UnityEngine.PlayerLoop.EarlyUpdate: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct EarlyUpdate
    {
        public struct UpdatePreloading { }
        public struct ScriptRunDelayedStartupFrame { }
    }
}
