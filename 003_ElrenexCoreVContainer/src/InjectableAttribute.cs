/*
 * Marks a class for injection and names the lifetime scope to use; the Type overload stores its
 * FullName, which matches NamedLifetimeScope's default name.
 */
using System;

namespace Elrenex.Core.VContainer
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InjectableAttribute : Attribute
    {
        public const string DefaultScope = null;

        public string Scope { get; private set; }

        public InjectableAttribute(string scope = DefaultScope)
        {
            Scope = scope;
        }

        public InjectableAttribute(Type scope)
        {
            Scope = scope?.FullName;
        }
    }
}
