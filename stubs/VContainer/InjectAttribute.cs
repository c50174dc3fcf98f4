// Stand-in for VContainer.InjectAttribute: marks the fields, properties, methods and constructor the container fills.
using System;

namespace VContainer
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false, Inherited = true)]
    public class InjectAttribute : Attribute
    {
    }
}
