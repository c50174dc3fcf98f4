// Stand-in for Unity.Entities' [WorldSystemFilter]: a default World creates the system only if the flags include Default.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class WorldSystemFilterAttribute : Attribute
    {
        public WorldSystemFilterAttribute(WorldSystemFilterFlags flags, WorldSystemFilterFlags childDefaultFlags = WorldSystemFilterFlags.Default)
        {
            FilterFlags = flags;
            ChildDefaultFilterFlags = childDefaultFlags;
        }

        public WorldSystemFilterFlags FilterFlags { get; }
        public WorldSystemFilterFlags ChildDefaultFilterFlags { get; }
    }
}
