// Stand-in for Unity.Entities' EntityQueryDesc: the All / Any / None component lists of a query.
using System;

namespace Unity.Entities
{
    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public ComponentType[] Disabled = Array.Empty<ComponentType>();
        public ComponentType[] Absent = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;
    }
}
