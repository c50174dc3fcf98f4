// Stand-in for Unity.Entities' [WithAll] on an IJobEntity: extra component types the entities must have.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithAllAttribute : Attribute
    {
        public WithAllAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }
}
