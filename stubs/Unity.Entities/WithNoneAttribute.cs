// Stand-in for Unity.Entities' [WithNone] on an IJobEntity: component types the entities must not have.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithNoneAttribute : Attribute
    {
        public WithNoneAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; }
    }
}
