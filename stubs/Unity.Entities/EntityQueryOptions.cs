// Stand-in for Unity.Entities' EntityQueryOptions: the labels only (no prefab or disabled entities exist here).
using System;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions
    {
        Default = 0,
        IncludePrefab = 1,
        IncludeDisabledEntities = 2,
        FilterWriteGroup = 4,
        IgnoreComponentEnabledState = 8,
        IncludeSystems = 16
    }
}
