// Stand-in for VContainer.RegistrationBuilder: one registration (its type, lifetime, the types it answers to, and
// how it is made: constructor, factory, instance or component).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VContainer
{
    /// <summary>
    /// Unlike VContainer's, this builder has no virtual Build that returns a Registration, and no
    /// As overloads for three or four types.
    /// </summary>
    public class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly List<Type> InterfaceTypes = new List<Type>();
        internal readonly List<(string name, Type type, object value)> Parameters = new List<(string, Type, object)>();
        internal Func<IObjectResolver, object> Factory;
        internal object Instance;
        internal bool HasInstance;
        internal bool InjectInstance;
        internal Func<object> FindInstance;

        public RegistrationBuilder(Type implementationType, Lifetime lifetime)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
        }

        public RegistrationBuilder As<TInterface>() => As(typeof(TInterface));
        public RegistrationBuilder As<T1, T2>() => As(typeof(T1)).As(typeof(T2));
        public RegistrationBuilder As(params Type[] interfaceTypes)
        {
            foreach (var t in interfaceTypes)
            {
                if (!t.IsAssignableFrom(ImplementationType)) throw new VContainerException(t, $"{ImplementationType} is not assignable from {t}");
                if (!InterfaceTypes.Contains(t)) InterfaceTypes.Add(t);
            }
            return this;
        }
        public RegistrationBuilder AsSelf() => As(ImplementationType);
        public RegistrationBuilder AsImplementedInterfaces()
        {
            foreach (var t in ImplementationType.GetInterfaces()) if (!InterfaceTypes.Contains(t)) InterfaceTypes.Add(t);
            return this;
        }
        public RegistrationBuilder WithParameter<TParam>(TParam value) { Parameters.Add((null, typeof(TParam), value)); return this; }
        public RegistrationBuilder WithParameter(string name, object value) { Parameters.Add((name, null, value)); return this; }
        public RegistrationBuilder WithParameter(Type type, object value) { Parameters.Add((null, type, value)); return this; }

        internal IEnumerable<Type> ServiceTypes => InterfaceTypes.Count > 0 ? InterfaceTypes : new[] { ImplementationType };
    }
}
