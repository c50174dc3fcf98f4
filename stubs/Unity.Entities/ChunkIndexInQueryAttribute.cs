// Stand-in for Unity.Entities' [ChunkIndexInQuery]: an IJobEntity Execute parameter (always 0: one chunk here).
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ChunkIndexInQueryAttribute : Attribute
    {
    }
}
