// Stand-in for Unity.Collections' [NativeDisableParallelForRestriction]: a marker only (jobs run inline).
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
}
