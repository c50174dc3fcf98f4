// Stand-in for Unity.Entities' [DisableAutoCreation]: keeps a system out of the default World.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Assembly, Inherited = false)]
    public sealed class DisableAutoCreationAttribute : Attribute
    {
    }
}
