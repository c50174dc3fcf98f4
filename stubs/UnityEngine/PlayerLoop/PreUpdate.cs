// Stand-in for UnityEngine.PlayerLoop.PreUpdate: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct PreUpdate
    {
        public struct PhysicsUpdate { }
    }
}
