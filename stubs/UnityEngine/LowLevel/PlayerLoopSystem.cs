// Stand-in for UnityEngine.LowLevel.PlayerLoopSystem: one system of the player loop; the stand-in's frame loop
// (EngineLoop) calls updateDelegate of each system in order, then its sub-systems.
using System;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();

        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        public IntPtr updateFunction;
        public IntPtr loopConditionFunction;

        public override string ToString() => type?.Name ?? "";
    }
}
