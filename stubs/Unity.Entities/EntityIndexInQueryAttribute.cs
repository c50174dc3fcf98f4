// Stand-in for Unity.Entities' [EntityIndexInQuery]: an IJobEntity Execute parameter that receives the entity's running index.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class EntityIndexInQueryAttribute : Attribute
    {
    }
}
