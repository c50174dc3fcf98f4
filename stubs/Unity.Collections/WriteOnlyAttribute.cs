// Stand-in for Unity.Collections' [WriteOnly] job-field attribute: a marker only.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class WriteOnlyAttribute : Attribute { }
}
