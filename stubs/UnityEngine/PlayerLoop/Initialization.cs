// Stand-in for UnityEngine.PlayerLoop.Initialization: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct Initialization
    {
        public struct PlayerUpdateTime { }
        public struct SynchronizeState { }
    }
}
