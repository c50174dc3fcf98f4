// Stand-in for Unity.Collections.LowLevel.Unsafe's [NativeDisableContainerSafetyRestriction]: a marker only.
using System;

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}
