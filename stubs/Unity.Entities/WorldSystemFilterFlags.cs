// Stand-in for Unity.Entities' WorldSystemFilterFlags: which kinds of World a system belongs to.
using System;

namespace Unity.Entities
{
    [Flags]
    public enum WorldSystemFilterFlags : uint
    {
        Default = 1 << 0,
        Editor = 1 << 1,
        EntitySceneOptimizations = 1 << 2,
        ProcessAfterLoad = 1 << 3,
        BakingSystem = 1 << 4,
        ServerSimulation = 1 << 5,
        ClientSimulation = 1 << 6,
        LocalSimulation = 1 << 7,
        Presentation = 1 << 8,
        ThinClientSimulation = 1 << 9,
        All = ~0u
    }
}
