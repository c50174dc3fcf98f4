// Stand-in for Unity.Entities' [RequireMatchingQueriesForUpdate]: the system updates only when one of its queries has entities.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class RequireMatchingQueriesForUpdateAttribute : Attribute
    {
    }
}
